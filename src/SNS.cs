/*
 * Converts user and post records from the MelroLix and WeiboKit clients into shared SNSUser and
 * SNSPost objects, so the rest of the game handles either network the same way. Each post's author
 * goes through the matching SNSUser conversion.
 */
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Tavern.Common;
using Tavern.Popup;

public class SNSUser {
    public long ID;
    public string Name;
    public string ScreenName;
    public string Icon;
    public string LargeIcon;

    /// <summary>
    /// LargeIcon is built by replacing "_normal" in the icon URL with "_400x400"; a URL without
    /// "_normal" yields the same address as Icon.
    /// </summary>
    public static SNSUser from(MelroLix.TweetUser it) {
        return new SNSUser() {
            ID = it.id,
            Name = it.name,
            ScreenName = it.screen_name,
            Icon = it.profile_image_url_https,
            LargeIcon = it.profile_image_url_https.Replace("_normal", "_400x400"),
        };
    }
    public static SNSUser from(WeiboKit.UserResponse it) {
        return new SNSUser() {
            ID = it.id,
            Name = it.name,
            ScreenName = it.screen_name,
            Icon = it.profile_image_url,
            LargeIcon = it.avatar_large,
        };
    }
}

public class SNSPost {
    public SNSUser User;
    public string Text;

    public static SNSPost from(MelroLix.Tweet it) {
        return new SNSPost() {
            User = SNSUser.from(it.user),
            Text = it.text,
        };
    }
    public static SNSPost from(WeiboKit.StatusResponse it) {
        return new SNSPost() {
            User = SNSUser.from(it.user),
            Text = it.text,
        };
    }
}
