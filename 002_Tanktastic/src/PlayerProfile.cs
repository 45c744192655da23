/*
 * Shows the logged-in player's profile panel and three sub-screens: the rank table, a
 * change-password form and a top-50 rating board. ShowPlayerProfile fills its labels from
 * AccountManager.loggedInAccount and the Player.ranks thresholds. Rank rows are created when the
 * table opens and destroyed when it closes. The rating board keeps one cached Profile list per
 * period, fetched from AccountManager.GetAccounts on first view while a blocking wait message
 * shows. UpdateRaitingList reuses the row objects in _ListObj and adds or destroys rows until
 * their count matches the list. Closing the board destroys the rows but keeps the cached lists, so
 * a period fetched successfully is not fetched again.
 */
using uLink;
using Jboy;
using UnityEngine;
using System.Collections.Generic;
using Tanktastic;

public class PlayerProfile : UnityEngine.MonoBehaviour
{
    public UISprite imgRank;
    public UILabel lblNickname;
    public UILabel lblPlayerScore, lblPremium;
    public UISlider slrUserScore;
    public UILabel lblRank;
    public UILabel lblRankNumber;
    public UILabel lblRatingDay;
    public UILabel lblRatingWeek;
    public UILabel lblRatingMonth;
    public UISprite imgPremiumSlider;

    public GameObject RanksItem;
    public GameObject RanksParrent;
    public GameObject panelChangePassword;
    public GameObject panelProfile;
    public UIInput password;
    public UIInput repassword;

    public GameObject panelRating;
    public GameObject RatingItem;
    public GameObject RatingParrent;
    public UISprite backgroundRating;
    public UIScrollView clippedPanel;
    public UISprite imgDay;
    public UISprite imgWeek;
    public UISprite imgMonth;
    public UILabel lblRating;

    /// <summary>
    /// Per-period caches, where an empty list means not fetched yet. A failed fetch leaves the list
    /// empty, so the next click on that tab fetches again.
    /// </summary>
    private List<Tanktastic.Profile> _DayliPlayerRatingList = new List<Tanktastic.Profile>();
    private List<Tanktastic.Profile> _WeekPlayerRatingList = new List<Tanktastic.Profile>();
    private List<Tanktastic.Profile> _MonthPlayerRatingList = new List<Tanktastic.Profile>();

    /// <summary>
    /// Rating row transforms in display order. Index i is the row for place i + 1.
    /// </summary>
    private List<Transform> _ListObj = new List<Transform>();

    public void EnableProfile()
    {
        gameObject.SetActive(true);
        ShowPlayerProfile();
    }

    public void DisableProfile()
    {
        gameObject.SetActive(false);
        // Closing the profile sets Garage's nowShowing back to the main menu.
        Garage.Instance.nowShowing = Garage.MenuItem.MainMenu;
    }

    public void OnClosePlayerProfileClick()
    {
        DisableProfile();
    }

    void ShowPlayerProfile()
    {
        imgRank.spriteName = Garage.Instance.imgRank.spriteName;
        lblPlayerScore.text = AccountManager.loggedInAccount.experience.ToString();
        lblNickname.text = AccountManager.loggedInAccount.username;
        lblRank.text = Localization.Get("rank" + AccountManager.loggedInAccount.rank);
        lblRankNumber.text = Localization.Get("rank") + " " + AccountManager.loggedInAccount.rank;
        lblRatingDay.text = AccountManager.loggedInAccount.dailyrating.ToString();
        lblRatingWeek.text = AccountManager.loggedInAccount.weeklyrating.ToString();
        lblRatingMonth.text = AccountManager.loggedInAccount.monthlyrating.ToString();

        // At or past the last threshold, the bar is full and no "/next" target is appended to the
        // score.
        if (AccountManager.loggedInAccount.rank >= Player.ranks.Length - 1)
        {  
            slrUserScore.value = 1.0f;
        }
        else 
        {
            // Progress within the current rank. With ranks[r] = 1000, ranks[r+1] = 3000 and
            // experience 2000, the bar shows 0.5 and the label shows "2000/3000".
            slrUserScore.value = ((float)AccountManager.loggedInAccount.experience - (float)Player.ranks[AccountManager.loggedInAccount.rank]) / ((float)Player.ranks[AccountManager.loggedInAccount.rank + 1] - (float)Player.ranks[AccountManager.loggedInAccount.rank]);
            lblPlayerScore.text += "/" + Player.ranks[AccountManager.loggedInAccount.rank + 1];
        }

        // Premium counts as active while the server time is before the stored expiry. The expiry
        // date is shown as dd.MM.yyyy after a red color tag.
        if (OnlineClient.ServerTime < AccountManager.loggedInAccount.premium)
        {
            lblPremium.text = Localization.Get("premium-account-expires") + "[ff0000] " + string.Format("{0:dd.MM.yyyy}", AccountManager.loggedInAccount.premium);
            imgPremiumSlider.spriteName = "progressbar_foreground_gold";
        }
        else
        {
            imgPremiumSlider.spriteName = "progressbar_foreground_4";
            lblPremium.text = string.Empty;
        }
    }

    void FillingPanelRanks()
    {
        // Adds one row per rank threshold, 87 units apart going down. N0 groups the digits, and
        // commas become spaces, so 12,500 shows as "12 500".
        for (int i = 0; i < Player.ranks.Length; i++)
        {
            GameObject obj = NGUITools.AddChild(RanksParrent, RanksItem);
            obj.transform.localPosition = new Vector3(0.0f, -87 * i, 0.0f);
            obj.transform.Find("Image - Rank").GetComponent<UISprite>().spriteName = "rank" + i.ToString();
            obj.transform.Find("Label - Rank").GetComponent<UILabel>().text = Localization.Get("rank" + i.ToString());
            obj.transform.Find("Label - Exp").GetComponent<UILabel>().text = string.Format("{0,0:N0}", Player.ranks[i]).Replace(",", " "); ;
            obj.name = "RanksItem" + i.ToString();
        }
    }

    void ClearPanelRanks()
    {
        foreach (Transform child in RanksParrent.transform)
            Destroy(child.gameObject);
    }

    public void OnShowRanksClick()
    {
        // Rows are created on every open, so OnCloseRanksClick must clear them, or the next open
        // would add a second set.
        FillingPanelRanks();
        Garage.Instance.panelRanks.SetActive(true);
    }

    public void OnCloseRanksClick()
    {
        ClearPanelRanks();
        Garage.Instance.panelRanks.SetActive(false);
    }

    // Changing Password
    public void OnShowChangePasswordClick()
    {
        panelProfile.SetActive(false);
        panelChangePassword.SetActive(true);
        password.value = string.Empty;
        repassword.value = string.Empty;
    }

    public void OnCloseChangePasswordClick()
    {
        panelChangePassword.SetActive(false);
        panelProfile.SetActive(true);
    }

    public void OnSaveChangePasswordClick()
    {
        // An empty field and a mismatch both show reg-error-4. A password that fails
        // Utils.isPasswordValid shows reg-error-8.
        if (password.value.Equals(string.Empty) || repassword.value.Equals(string.Empty))
        {
            Garage.Instance.showErrorMessage(Localization.Get("reg-error-4"), 5);
            return;
        }

        if (!password.value.Equals(repassword.value))
        {
            Garage.Instance.showErrorMessage(Localization.Get("reg-error-4"), 5);
            return;
        }

        if (!Utils.isPasswordValid(password.value)) 
        {
            Garage.Instance.showErrorMessage(Localization.Get("reg-error-8"), 5);
            return;
        }

        // Only after all checks pass is the new password handed to Garage. The fields are then
        // cleared and the profile panel returns.
        Garage.Instance.changeUserPassword(password.value);
        password.value = string.Empty;
        repassword.value = string.Empty;
        panelChangePassword.SetActive(false);
        panelProfile.SetActive(true);

    }

    // ++++++Rating Panel  +++++++++++++++++++++++++++++++++++++++++++++
    // Show Rating Panel
    public void OnShowRatingClick()
    {
        panelRating.SetActive(true);
        panelProfile.SetActive(false);
        // The rating board always opens on the daily tab.
        OnDailyClick();
    }

    public void OnCloseRatingClick()
    {
        panelRating.SetActive(false);
        panelProfile.SetActive(true);  
        // Clearing _ListObj together with the destroyed rows makes UpdateRaitingList rebuild from
        // zero next time. The cached lists stay.
        ClearRatingPanel();
    }

    public void OnDailyClick()
    {
        // Only the active tab's marker is shown, and the player's own daily rating is written in a
        // colored tag.
        imgDay.enabled = true;
        imgWeek.enabled = false;
        imgMonth.enabled = false;
        lblRating.text = Localization.Get("your-rating") + " [98E5FF]" + AccountManager.loggedInAccount.dailyrating + "[-]";

        // Fetches the first 50 accounts sorted by daily rating only when the cache is empty. The
        // callback closes the wait message whatever the result, but it stores and draws the list
        // only on Success.
        if (_DayliPlayerRatingList.Count == 0)
        {
            Garage.Instance.showBlockMessage(Localization.Get("please-wait"));
            AccountManager.GetAccounts(0, 50, Sort.DailyRating, (AccountManager.Operation.Result result, List<Tanktastic.Profile> list) =>
            {
                MessageInfo.Instance.CloseBlockMessage();
                if (result == AccountManager.Operation.Result.Success)
                {
                    _DayliPlayerRatingList = list;
                    UpdateRaitingList(_DayliPlayerRatingList, Sort.DailyRating);
                }
            });
        }
        else
        {
            UpdateRaitingList(_DayliPlayerRatingList, Sort.DailyRating);

        }
    }

    public void OnWeekClick()
    {
        imgDay.enabled = false;
        imgWeek.enabled = true;
        imgMonth.enabled = false;
        lblRating.text = Localization.Get("your-rating") + " [98E5FF]" + AccountManager.loggedInAccount.weeklyrating + "[-]";

        // Same flow as the daily tab, using the weekly sort and cache.
        if (_WeekPlayerRatingList.Count == 0)
        {
            Garage.Instance.showBlockMessage(Localization.Get("please-wait"));
            AccountManager.GetAccounts(0, 50, Sort.WeekRating, (AccountManager.Operation.Result result, List<Tanktastic.Profile> list) =>
            {
                MessageInfo.Instance.CloseBlockMessage();
                if (result == AccountManager.Operation.Result.Success)
                {
                    _WeekPlayerRatingList = list;
                    UpdateRaitingList(_WeekPlayerRatingList, Sort.WeekRating);
                }
            });
        }
        else
        {
            UpdateRaitingList(_WeekPlayerRatingList, Sort.WeekRating);
        }
    }

    public void OnMonthClick()
    {
        imgDay.enabled = false;
        imgWeek.enabled = false;
        imgMonth.enabled = true;
        lblRating.text = Localization.Get("your-rating") + " [98E5FF]" + AccountManager.loggedInAccount.monthlyrating + "[-]";

        // Same flow as the daily tab, using the monthly sort and cache.
        if (_MonthPlayerRatingList.Count == 0)
        {
            Garage.Instance.showBlockMessage(Localization.Get("please-wait"));
            AccountManager.GetAccounts(0, 50, Sort.MonthRating, (AccountManager.Operation.Result result, List<Tanktastic.Profile> list) =>
            {
                MessageInfo.Instance.CloseBlockMessage();
                if (result == AccountManager.Operation.Result.Success)
                {
                    _MonthPlayerRatingList = list;
                    UpdateRaitingList(_MonthPlayerRatingList, Sort.MonthRating);
                }
            });
        }
        else
        {
            UpdateRaitingList(_MonthPlayerRatingList, Sort.MonthRating);
        }
    }

    void UpdateRaitingList(List<Tanktastic.Profile> list, Tanktastic.Sort sort)
    {
        // Grows by appending rows from the current count. For example, 3 rows and 50 entries adds
        // indices 3 to 49.
        if (_ListObj.Count < list.Count)
        {
            for (int i = _ListObj.Count; i < list.Count; i ++)
            {
                AddRatingItem(i);
            }
        }

        // Shrinks from the end. For example, 50 rows and 10 entries removes indices 49 down to 10.
        if (_ListObj.Count > list.Count)
        {
            for (int i = _ListObj.Count; i > list.Count; i --)
            {
                RemoveRatingItem(i - 1);
            }
        }

        // Every row is rewritten, because reused rows still hold the previous period's text. The
        // scroll position is then reset.
        for (int i = 0; i < list.Count; i ++)
        {
            UpdateRatingItem(list[i], sort, i);
        }

        clippedPanel.ResetPosition();
    }

    void AddRatingItem(int i)
    {
        Transform tr = NGUITools.AddChild(RatingParrent, RatingItem).transform;
        // Row i sits 51 units below row i - 1, and its width is matched to the rating background.
        tr.localPosition = new Vector3(0.0f, -i * 51, 0.0f);
        tr.name = "Item " + i;
        tr.GetComponent<UISprite>().width = backgroundRating.width;
        _ListObj.Add(tr);
    }
      
    void RemoveRatingItem(int i)
    {
        // Callers remove from the last index down, so the indices of earlier rows stay valid.
        Destroy(_ListObj[i].gameObject);
        _ListObj.RemoveAt(i);
    }

    void UpdateRatingItem(Tanktastic.Profile profile, Tanktastic.Sort sort, int i)
    {
        // The logged-in player's name is drawn in green. The place number is i + 1 in gold.
        if (profile.Id == AccountManager.loggedInAccount.Id)
            _ListObj[i].Find("Label - Name").GetComponent<UILabel>().text =
                "[FDB813]" + (i + 1) + ".[-]  [00FF00]" + profile.username + "[-]";
        else
            _ListObj[i].Find("Label - Name").GetComponent<UILabel>().text =
                "[FDB813]" + (i + 1) + ".[-]  " + profile.username;

        // Any sort other than daily or weekly shows the monthly rating.
        if (sort == Tanktastic.Sort.DailyRating)
            _ListObj[i].Find("Label - Amount").GetComponent<UILabel>().text = profile.dailyrating.ToString();
        else if (sort == Tanktastic.Sort.WeekRating)
            _ListObj[i].Find("Label - Amount").GetComponent<UILabel>().text = profile.weeklyrating.ToString();
        else
            _ListObj[i].Find("Label - Amount").GetComponent<UILabel>().text = profile.monthlyrating.ToString();
    }

    void ClearRatingPanel()
    {
        // Destroys every child of RatingParrent, including children not tracked in _ListObj.
        foreach (Transform tr in RatingParrent.transform)
            Destroy(tr.gameObject);
        _ListObj.Clear();
    }
}
