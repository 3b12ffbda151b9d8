using UnityEngine;

public class SelleTroUser {
    public SelleTroUser(string id, string accessToken){
        Id = id;
        AccessToken = accessToken;
    }

    /// <summary>
    /// Gets the id.
    /// </summary>
    /// <value>
    /// The id.
    /// </value>
    public string Id { get; private set; }

    /// <summary>
    /// Gets the access token.
    /// </summary>
    /// <value>
    /// The access token.
    /// </value>
    public string AccessToken { get; private set; }

    /// <summary>
    /// Gets or sets the name of the user.
    /// </summary>
    /// <value>
    /// The name of the user.
    /// </value>
    public string UserName { get; private set; }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    /// <value>
    /// The password.
    /// </value>
    public string Password { get; private set; }

    /// <summary>
    /// Gets or sets the email.
    /// </summary>
    /// <value>
    /// The email.
    /// </value>
    public string Email { get; private set; }

    /// <summary>
    /// Saves the login.
    /// </summary>
    /// <param name='username'>
    /// Username.
    /// </param>
    /// <param name='password'>
    /// Password.
    /// </param>
    /// <param name='email'>
    /// Email.
    /// </param>
    public void SaveLogin(string username, string password, string email)
    {
        if (!string.IsNullOrEmpty(username))
        {
            UserName = username;
            PlayerPrefs.SetString("wb_username", UserName);
        }
        if (!string.IsNullOrEmpty(password))
        {
            Password = password;
            PlayerPrefs.SetString("wb_password", Password);
        }
        if (!string.IsNullOrEmpty(email))
        {
            Email = email;
            PlayerPrefs.SetString("wb_email", Email);
        }
        PlayerPrefs.Save();
    }
}
