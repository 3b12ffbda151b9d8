/*
 * Turns one JSON object into an inbox message in the current language, together with its gold and
 * key rewards and its collected and read flags. The constructor looks for a block suffixed with
 * the language code first. It then falls back to unsuffixed keys when no localized title is found.
 * Status and Read are kept as raw objects, or null when absent.
 */
using UnityEngine;
using System;
using I2.Loc;

public class MessageData {
    public JSONObject Message;
    public JSONObject Resource;
    public JSONObject Status;
    public JSONObject Read;
    public string Id;
    public string Type;
    public string Title;
    public string Text;
    public string From;
    public int Gold;
    public int GoldenKeys;
    public int SilverKeys;
    public DateTime Date;
    public bool Collected;
    public bool IsRead;

    public MessageData(JSONObject data)
    {
        // For language code "fr" the block under "message_fr" is preferred, and the plain
        // "message" block is taken only when that field lookup returns null.
        Message = data.GetField("message_" + LocalizationManager.CurrentLanguageCode);
        if (Message == null) {
            Message = data.GetField("message");
        }
        Resource = data.GetField("resource");
        if (data.HasField("status"))
        {
            Status = data.GetField("status");
        }
        else {
            Status = null;
        }
        Id = data.GetString("_id", string.Empty);
        // These keys join the language code with no underscore, unlike the "message_" lookup
        // above, so "fr" gives "messagefr" and "textfr".
        Title = Message.GetString("message" + LocalizationManager.CurrentLanguageCode, string.Empty);
        Text = Message.GetString("text" + LocalizationManager.CurrentLanguageCode, string.Empty);
        Type = data.GetString("type" + LocalizationManager.CurrentLanguageCode, string.Empty);
        From = data.GetString("from" + LocalizationManager.CurrentLanguageCode, string.Empty);
        Gold = Resource.GetInt("gold", 0);
        GoldenKeys = Resource.GetInt("golden_keys", 0);
        SilverKeys = Resource.GetInt("silver_keys", 0);
        // The creation time defaults to the current UTC time when the object carries none, so such
        // a message sorts as the newest.
        Date = data.GetDate("created", DateTime.UtcNow);
        // Collected is true only when a "status" object exists and its "collected" flag is true.
        // The read flag below follows the same two-level rule.
        if (Status != null && Status.HasField("collected"))
        {
            Collected = Status.GetBool("collected", false);
        }
        else {
            Collected = false;
        }

        if (data.HasField("read"))
        {
            Read = data.GetField("read");
            if (Read.HasField("isRead"))
            {
                IsRead = Read.GetBool("isRead", false);
            }
            else {
                IsRead = false;
            }
        }
        else {
            Read = null;
            IsRead = false;
        }

        // An empty localized title swaps all four text fields to their plain keys at once. Title,
        // text, type and sender therefore never mix a localized value with an unlocalized one,
        // even when, say, "textfr" was found.
        if (Title == string.Empty)
        {
            Title = Message.GetString("title", string.Empty);
            Text = Message.GetString("text", string.Empty);
            Type = data.GetString("type", string.Empty);
            From = data.GetString("from", string.Empty);
        }
    }
}
