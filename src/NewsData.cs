/*
 * Turns one JSON object into a news article in the current language. Fields suffixed with "_" plus
 * the language code are read first. Unlocalized keys then fill in whatever stayed empty. The date
 * defaults to the current UTC time.
 */
using UnityEngine;
using System;
using I2.Loc;

public class NewsData {
    public string Id;
    public string Image;
    public string Title;
    public string Body;
    public string Category;
    public DateTime Date;
    public bool Featured;
    public string FeaturedUrl;

    public NewsData(JSONObject data)
    {
        Id = data.GetString("_id", string.Empty);
        Image = data.GetString("image_" + LocalizationManager.CurrentLanguageCode, string.Empty);
        Title = data.GetString("title_" + LocalizationManager.CurrentLanguageCode, string.Empty);
        Body = data.GetString("body_" + LocalizationManager.CurrentLanguageCode, string.Empty);
        Category = data.GetString("category_" + LocalizationManager.CurrentLanguageCode, string.Empty);
        Date = data.GetDate("timestamp", DateTime.UtcNow);
        Featured = data.GetBool("featured_article", false);
        FeaturedUrl = data.GetString("featured_url_" + LocalizationManager.CurrentLanguageCode, string.Empty);
        // With code "de", a missing "title_de" replaces title, body and category together from the
        // plain keys, even if "body_de" was present. The URL and image below fall back one by one
        // instead.
        if(Title == string.Empty) {
            Title = data.GetString("title", string.Empty);
            Body = data.GetString("body", string.Empty);
            Category = data.GetString("category", string.Empty);
        }
        if (FeaturedUrl == string.Empty)
        {
            FeaturedUrl = data.GetString("featured_url", string.Empty);
        }
        if (Image == string.Empty)
        {
            Image = data.GetString("image", string.Empty);
        }

    }
}
