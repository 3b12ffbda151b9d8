/*
 * Lists the player's Facebook friends who also have Facebook linked in the game, with their
 * avatars. Awake collects the rows already under parent and hides them and their medal labels.
 * OnEnable hides everything and calls Init, which either shows the Facebook login object or asks
 * Facebook for the friend list. LoadAvatars fetches any missing profile images into m_avatars and
 * waits for every callback before PopulateFriends adds rows and fills and shows the matched ones.
 */
using System.Collections;
using System.Collections.Generic;
using Prime31;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
    public partial class FriendsPanel : BaseWindow
    {
        public LayoutGroup parent;
        public TextMeshProUGUI info;

        /// <summary>
        /// Rows in child order; PopulateFriends indexes it in step with the Facebook friend list.
        /// </summary>
        private readonly List<FriendListItem> m_items = new List<FriendListItem>();
        /// <summary>
        /// Avatar cache keyed by raw Facebook id and kept for the panel's lifetime, so reopening
        /// fetches only ids not seen before.
        /// </summary>
        private readonly Dictionary<string, Texture2D> m_avatars = new Dictionary<string, Texture2D>();
        public GameObject facebookLogin, listItemPrefab;

        private void Awake()
        {
            if (parent)
            {
                foreach (Transform item in parent.transform)
                {
                    var friend = item.GetComponent<FriendListItem>();
                    if (!friend) continue;
                    if (friend.medals)
                    {
                        friend.medals.gameObject.SetActive(false);
                    }
                    m_items.Add(friend);
                    item.gameObject.SetActive(false);
                }
            }
        }

        public override void SendBackButtonClick()
        {
            if (GUIManager.instance != null)
            {
                if (string.IsNullOrEmpty(ProfileManager.m_clanId))
                {
                    GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyCreatePanel);
                }
                else
                {
                    GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
                }
            }
        }

        private void OnEnable()
        {
            // Rows are hidden before Init so results from an earlier opening do not show while
            // friends load.
            foreach (Transform item in parent.transform)
            {
                item.gameObject.SetActive(false);
            }
            if (facebookLogin)
            {
                facebookLogin.SetActive(false);
            }

            if (parent)
            {
                parent.gameObject.SetActive(true);
            }

            if (info)
            {
                info.gameObject.SetActive(false);
            }
            CompanyMenu.Instance.MenuBar.SetButton(GUIManager.Panel.CompanyFriendsPanel);
            Init();
        }

        private void OnDisable()
        {
        }

        private void Init()
        {
            if (SocialManager.Instance.IsFacebookAuthenticated)
            {
                // On error, the list is hidden and the error text is written to info, which
                // OnEnable hid, so it is shown again here.
                Facebook.instance.getFriends((error, result) =>
                {
                    if (string.IsNullOrEmpty(error))
                    {
                        StartCoroutine(LoadAvatars(result));
                    }
                    else
                    {
                        Debug.LogError(error);
                        if (parent)
                        {
                            parent.gameObject.SetActive(false);
                        }

                        if (info)
                        {
                            info.text = "Unable to find friends, please try another time\nError: " + error;
                            info.gameObject.SetActive(true);
                        }
                    }
                });
            }
            else
            {
                if (facebookLogin)
                {
                    facebookLogin.SetActive(true);
                }
            }
        }

        private IEnumerator LoadAvatars(FacebookFriendsResult friends)
        {
            // A missing or empty friend list ends the coroutine, leaving every row hidden.
            if (friends == null || friends.data == null || friends.data.Count <= 0)
            {
                yield break;
            }
            // Counts image requests still outstanding; each callback decrements it, and the loop
            // below waits one frame at a time until it reaches zero.
            var pending = 0;

            foreach (var friend in friends.data)
            {
                if (m_avatars.ContainsKey(friend.id))
                {
                    continue;
                }
                pending++;
                Facebook.instance.fetchProfileImageForUserId(friend.id, tex =>
                {
                    if (tex != null)
                    {
                        m_avatars[friend.id] = tex;
                    }
                    else
                    {
                        // A failed fetch still gets an entry, a white texture, so each fetched id
                        // can be looked up in PopulateFriends.
                        m_avatars[friend.id] = Texture2D.whiteTexture;
                    }
                    pending--;
                });
            }

            while (pending > 0)
            {
                yield return null;
            }
            PopulateFriends(friends);
        }

        private void PopulateFriends(FacebookFriendsResult friends)
        {
            if (friends == null || friends.data == null || friends.data.Count <= 0)
            {
                return;
            }

            if (!parent || !listItemPrefab) return;
            var friendInfos = SocialManager.Instance.GetFriendsWithFacebookLinked();

            if (friendInfos == null) return;
            var count = friendInfos.Count;
            // Rows are created only to bring the child count up to the number of linked friends;
            // e.g. 3 children and 5 linked friends create 2 more.
            var h = parent.transform.childCount;

            if (h < count)
            {
                var missingRows = count - h;
                for (var i = 0; i < missingRows; i++)
                {
                    var flt = Instantiate(listItemPrefab, parent.transform).GetComponent<FriendListItem>();
                    if (flt != null)
                    {
                        var transform = flt.GetComponent<RectTransform>();
                        transform.anchoredPosition3D = Vector3.zero;
                        transform.localScale = Vector3.one;
                        m_items.Add(flt);
                    }
                }
                // Marks the layout for rebuild only after rows were added.
                LayoutRebuilder.MarkLayoutForRebuild(parent.GetComponent<RectTransform>());
            }

            foreach (Transform transform2 in parent.transform)
            {
                transform2.gameObject.SetActive(false);
            }
            // Row j takes the j-th Facebook friend and is shown only if that friend's converted id
            // matches a linked friend's FacebookId, so unmatched rows stay hidden.
            var j = 0;
            while (j < count)
            {
                var flt = m_items[j];
                var facebookFriend = friends.data[j];
                if (facebookFriend != null && facebookFriend.id != string.Empty)
                {
                    // Linked friends store the id in the form returned by
                    // GetMd5SumForFacebookUserId, so the raw id is converted before comparing.
                    var md5SumForFacebookUserId = SocialManager.GetMd5SumForFacebookUserId(facebookFriend.id);
                    for (var k = 0; k < count; k++)
                    {
                        if (friendInfos[k].FacebookId != md5SumForFacebookUserId) continue;
                        flt.friendName.text = facebookFriend.name;
                        flt.friendFacebookId = md5SumForFacebookUserId;

                        var tex = m_avatars[facebookFriend.id];
                        // The sprite covers the whole avatar texture with its pivot at the centre.
                        flt.avatar.sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), Vector2.one / 2);
                        flt.gameObject.SetActive(true);
                    }
                }
                j++;
            }
        }
    }
}
