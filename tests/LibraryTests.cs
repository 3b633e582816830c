/*
 * These tests drive the main scene of the AR library app through taps, typed text and frame steps.
 * They check what the panels, downloaded files, saved list, shown model and audio become. Each
 * test opens Main first, and most call Settle so the handler's local and web lists are loaded
 * before any row, tile or button is touched. RunUntil advances frames until a condition holds, and
 * Frames steps a fixed count. Items are told apart by arId and their Chinese names: 1 is 老鼠 (the
 * mouse, the only local item at start), 2 is 小狗 (the dog), 3 is 小猫 (the cat) and 4 is 火车 (the
 * train).
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LibraryTests : AppTest
{
    /// <summary>Counts the rows the list panel makes from its row template.</summary>
    class MadeRow : MonoBehaviour { public static int count; void Awake() { count++; } }

    // The tile's item must be in the handler's last fetched list, which the update check may have replaced.
    static void RecommendedInWebList()
    {
        Settle();
        // If the list was swapped out, it is requested again and frames run until item 2 is back.
        // The tile tap that follows relies on the handler knowing that item.
        if (!Manager.WebARList.Contains(2)) { Manager.RefreshRecomendARList(); RunUntil(() => Manager.WebARList.Contains(2)); }
    }

    /// <summary>
    /// Clearing the singleton slot makes OpenMain build a fresh AuthorityManager. Off Android no
    /// token arrives, so every URL part except the fixed vapi value comes out empty. A second fresh
    /// instance built with the platform set to Android must ask the activity for token, version and
    /// product key.
    /// </summary>
    [Fact]
    public void SignInIsRefusedSoTheTokenStaysEmptyAndOnAndroidTheAppIsAsked()
    {
        // The private static singleton field is read through reflection. The test can then clear
        // it and put the saved instance back in finally, so later tests find the instance they
        // expect.
        var field = typeof(AuthorityManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
        var kept = field.GetValue(null);
        try
        {
            field.SetValue(null, null);
            OpenMain();
            var a = AuthorityManager.Instance;
            Assert.DoesNotContain("token received", Log);
            Assert.Equal("token=&vapi=1.0&version=&productKey=", string.Join("&", a.UrlToken, a.UrlVapi(), a.UrlVersion(), a.UrlProductKey()));
            // Player.Reset and a second clearing make the next OpenMain build another
            // AuthorityManager under the Android platform.
            Player.Reset();
            field.SetValue(null, null);
            Application.platform = RuntimePlatform.Android;
            // Only activity calls made after this count are checked, so calls left by the first
            // start cannot satisfy the assertions.
            int before = ActivityCalls().Length;
            OpenMain();
            var calls = ActivityCalls().Skip(before).ToArray();
            Assert.Contains("getToken", calls);
            Assert.Contains("getVersion", calls);
            Assert.Contains("getProductKey", calls);
        }
        finally { field.SetValue(null, kept); }
    }

    /// <summary>
    /// The update panel titled 可更新资源 must list 老鼠 as its only row, with an 更新 button. Tapping that
    /// button downloads the item again, and afterwards the saved list holds version "2" for arId 1
    /// and zodiac.ab lies directly under Saved.
    /// </summary>
    [Fact]
    public void UpdatePanelListsTheChangedItemAndUpdatingDownloadsTheNewVersion()
    {
        OpenMain();
        RunUntil(() => Title() == "可更新资源" && RowNames().Contains("老鼠"));
        Frames(1);
        Assert.Equal(new[] { "老鼠" }, RowNames());
        var row = Row("老鼠");
        Assert.Equal("更新", row.rightText.text);
        row.rightBtn.onClick.Invoke();
        // The download is finished once item 1 is back in the handler's items, so the saved files
        // are checked only after that point.
        RunUntil(() => Manager.ARItems.Any(i => i.arId == 1));
        Assert.Equal("2", SavedList().Single(i => i.arId == 1).version);
        Assert.True(File.Exists(Saved + "zodiac.ab"));
    }

    /// <summary>
    /// The shop shows all four web items in list order under the title 在线资源, including the ones not
    /// yet downloaded.
    /// </summary>
    [Fact]
    public void ShopButtonListsTheWholeCatalogue()
    {
        OpenMain();
        Settle();
        Tap("ShopButton");
        RunUntil(() => RowNames().Length == 4);
        Assert.Equal(new[] { "老鼠", "小狗", "小猫", "火车" }, RowNames());
        Assert.Equal("在线资源", Title());
    }

    [Fact]
    public void MoreShowsTheTypesAndATypeListsItsItems()
    {
        OpenMain();
        Settle();
        // Each switch folds the type panel; one tap on more still opens it once.
        for (int i = 0; i < 3; i++) Tap("NextButton");
        // MadeRow goes onto the row template. The count is reset after it is added, so an Awake on
        // the template itself is not counted. Each row cloned from the template copies the
        // component and adds one, which makes two rows for one tap.
        Get<ARBundlePanel>("ARBundlePanel").arItemPanel.AddComponent<MadeRow>();
        MadeRow.count = 0;
        Tap("MoreButton");
        Assert.Equal(2, MadeRow.count);
        Func<ARTypeItem[]> types = () => Get<ARTypePanel>("TypePanel").content.GetComponentsInChildren<ARTypeItem>();
        RunUntil(() => types().Length == 2);
        Assert.Equal(new[] { "动物", "交通工具" }, types().Select(t => t.typeName.text));
        // Turning on the second type's toggle filters the rows to 火车 and retitles the list 交通工具.
        // Turning on the first brings back the three animals in list order under 动物.
        types()[1].toggle.isOn = true;
        RunUntil(() => RowNames().SequenceEqual(new[] { "火车" }));
        Assert.Equal("交通工具", Title());
        types()[0].toggle.isOn = true;
        RunUntil(() => RowNames().SequenceEqual(new[] { "老鼠", "小狗", "小猫" }));
        Assert.Equal("动物", Title());
    }

    [Fact]
    public void SearchFieldShowsOneHitNoHitOrSeveral()
    {
        OpenMain();
        Settle();
        var ui = Get<UIManager>("UIManager");
        // Empty text must leave search mode off rather than list everything.
        Type("SearchField", "");
        Assert.False(ui.IsSearchMode);
        // "小" matches two names, so a 搜索结果 list of 小狗 and 小猫 appears.
        Type("SearchField", "小");
        RunUntil(() => Title() == "搜索结果" && RowNames().SequenceEqual(new[] { "小狗", "小猫" }));
        // With no hit, a message is shown above recommended rows, and every row is placed under
        // Content2. Here the recommendations are 老鼠 and 小狗.
        Type("SearchField", "恐龙");
        RunUntil(() => Find("UpperMsg") != null && FindAll("ARItemRow(Clone)").All(r => r.transform.parent.name == "Content2"));
        Assert.Equal("没有搜索到“恐龙”资源\n\n相关资源推荐:", TextOf("UpperMsg"));
        Assert.Equal(new[] { "老鼠", "小狗" }, RowNames());
        // A single hit on an item that is not yet local opens the download panel. Once the
        // download finishes, item 4 becomes current and its model is shown.
        Type("SearchField", "火车");
        RunUntil(() => Any("DownloadPanel").activeSelf);
        RunUntil(() => Browser.CurrentARItem.arId == 4 && !Any("DownloadPanel").activeSelf);
        Assert.Equal("train(Clone)", Model());
        Assert.Null(Find("ShowPanel"));
        // The search button brings back Background and removes WebCamera.
        Tap("SearchButton");
        Assert.NotNull(Find("Background"));
        Assert.Null(Find("WebCamera"));
    }

    /// <summary>
    /// Tile 2 is an item that is not downloaded, so it opens the download panel. Tile 1 is the
    /// local mouse, so it closes the panel and shows that item straight away.
    /// </summary>
    [Fact]
    public void RecommendationTilesOpenTheDownloadPanelOrShowALocalItem()
    {
        OpenMain();
        Settle();
        Tap("RecommendTile(Clone)", 2);
        Assert.True(Any("DownloadPanel").activeSelf);
        Tap("RecommendTile(Clone)", 1);
        Assert.False(Any("DownloadPanel").activeSelf);
        Assert.Equal(1, Browser.CurrentARItem.arId);
        Assert.Equal("mouse(Clone)", Model());
    }

    [Fact]
    public void CancellingARowsDownloadPutsTheRowBackAndRemovesTheFiles()
    {
        OpenMain();
        Settle();
        Tap("ShopButton");
        RunUntil(() => RowNames().Length == 4);
        Frames(1);
        var row = Row("小猫");
        // Tapping the thumbnail starts the download, and the right button turns into 取消.
        row.thumbnailBtn.onClick.Invoke();
        Assert.Equal("取消", row.rightText.text);
        // Waiting for the target image to land makes the cancel happen mid-download, with a file
        // already on disk to remove.
        RunUntil(() => File.Exists(Saved + "targets/3.png"));
        row.rightBtn.onClick.Invoke();
        Assert.Equal("noDownloaded", row.downloadIcon.sprite.name);
        Assert.False(row.rightBtn.gameObject.activeSelf);
        // Ten frames give the cancellation time to delete the files. The item must then be absent
        // from both the handler's items and the saved list.
        Frames(10);
        Assert.False(File.Exists(Saved + "targets/3.png") || File.Exists(Saved + "bundles/3.ab"));
        Assert.DoesNotContain(Manager.ARItems, i => i.arId == 3);
        Assert.DoesNotContain(SavedList(), i => i.arId == 3);
    }

    [Fact]
    public void DownloadPanelShowsProgressThenTheItemAndItsCancelSavesNothing()
    {
        OpenMain();
        // The helper makes sure tile 2's item is in the web list before the tile is tapped.
        RecommendedInWebList();
        var panel = Any("DownloadPanel");
        Tap("RecommendTile(Clone)", 2);
        Assert.True(panel.activeSelf);
        Tap("DownloadCancelButton");
        Assert.False(panel.activeSelf);
        // Real sleeps between frames give any running transfer wall-clock time to write. The
        // checks below then prove that a cancelled download leaves no files and no list entry.
        for (int i = 0; i < 10; i++) { Frames(1); Thread.Sleep(10); }
        Assert.False(File.Exists(Saved + "targets/2.png") || File.Exists(Saved + "bundles/2.ab"));
        Assert.DoesNotContain(SavedList(), i => i.arId == 2);
        // Tapping again restarts from "0%" and runs to the end: the dog becomes current, the panel
        // closes, and the bundle and list entry are saved.
        Tap("RecommendTile(Clone)", 2);
        Assert.Equal("0%", TextOf("DownloadProgress"));
        RunUntil(() => Browser.CurrentARItem.arId == 2 && !panel.activeSelf);
        Assert.Equal("dog(Clone)", Model());
        Assert.True(File.Exists(Saved + "bundles/2.ab"));
        Assert.Contains(SavedList(), i => i.arId == 2);
    }

    [Fact]
    public void LocalListDeletesAnItemOnlyThroughTheConfirmWindowsYesOnce()
    {
        OpenMain();
        Settle();
        // The cat is downloaded first, so the local list holds two rows to delete from.
        DownloadFromShop("小猫");
        Tap("LocalButton");
        Assert.Equal("已下载资源", Title());
        Frames(1);
        Assert.Equal(new[] { "老鼠", "小猫" }, RowNames());
        Assert.All(FindAll("RowRightText"), t => Assert.Equal("删除", t.GetComponent<Text>().text));
        Row("小猫").rightBtn.onClick.Invoke();
        // No closes the window and keeps both rows.
        Tap("NoButton");
        Assert.Null(Find("ConfirmWindow"));
        Assert.Equal(new[] { "老鼠", "小猫" }, RowNames());
        Row("小猫").rightBtn.onClick.Invoke();
        // The Yes button is kept so it can be pressed again after the window has gone. The log
        // count then proves the cat was deleted exactly once.
        var yes = Get<Button>("YesButton");
        Tap("YesButton");
        Assert.Null(Find("ConfirmWindow"));
        yes.onClick.Invoke();
        Assert.Equal(1, Count(Log, "删除AR资源包：3"));
        Assert.Equal(new[] { "老鼠" }, RowNames());
        Assert.False(File.Exists(Saved + "targets/3.png") || File.Exists(Saved + "bundles/3.ab"));
        Assert.DoesNotContain(SavedList(), i => i.arId == 3);
    }

    [Fact]
    public void NextAndPrevSwitchModelTitleNarrationAndParentsButton()
    {
        OpenMain();
        Settle();
        // The dog is downloaded so that Next has a second local item to move to.
        DownloadFromShop("小狗");
        var field = Get<InputField>("SearchField");
        // Search text is set so the check after switching can show it gets cleared.
        field.text = "狗";
        var mouse = Browser.CurrentARItem;
        var mouseClip = mouse.AudioCn;
        Tap("NextButton");
        // The item switched away from lets go of its assets: they load anew when asked for.
        Assert.NotSame(mouseClip, mouse.AudioCn);
        Assert.Equal(new[] { "dog(Clone)", "小狗", "dog_cn", "" }, new[] { Model(), TextOf("Title"), Audio.clip.name, field.text });
        Assert.True(Audio.isPlaying);
        // ParentsButton is missing for the dog and present for the mouse.
        Assert.Null(Find("ParentsButton"));
        // A second Next wraps from the dog back to the mouse, which plays mouse_tap.
        Tap("NextButton");
        Assert.Equal(new[] { "mouse(Clone)", "老鼠", "mouse_tap" }, new[] { Model(), TextOf("Title"), Audio.clip.name });
        Assert.NotNull(Find("ParentsButton"));
        Tap("PrevButton");
        Assert.Equal(new[] { "dog(Clone)", "小狗" }, new[] { Model(), TextOf("Title") });
        // Only one model stays under the browser after switching back and forth.
        Assert.Equal(1, Browser.transform.childCount);
        // After reloading Main, the current item is one of the two local ones and its prefab clone
        // is shown.
        SceneManager.LoadScene("Main");
        RunUntil(() => Browser.CurrentARItem != null);
        Assert.Contains(Browser.CurrentARItem.arId, new[] { 1, 2 });
        Assert.Equal(Browser.CurrentARItem.prefabPath + "(Clone)", Model());
    }

    [Fact]
    public void NarrationButtonsPlayTheirClipAndASecondTapStopsIt()
    {
        OpenMain();
        var buttons = new[] { "ChineseButton", "EnglishButton", "ParentsButton", "CyclopediaButton", "CommonButton", "StoryButton" };
        var clips = new[] { "mouse_cn", "mouse_en", "mouse_tap", "mouse_cyclopedia", "mouse_common", "mouse_story" };
        // Each narration button plays its own mouse clip on the first tap and stops it on the
        // second.
        for (int i = 0; i < buttons.Length; i++)
        {
            Tap(buttons[i]);
            Assert.True(Audio.isPlaying && Audio.clip.name == clips[i], buttons[i]);
            Tap(buttons[i]);
            Assert.False(Audio.isPlaying, buttons[i]);
        }
        // A standalone ARItemDetail with its own AudioSource is bound to the first local item.
        // Each play method must swap in its clip, and stopAudio must end playback.
        var detail = new GameObject("ARItemDetail").AddComponent<ARItemDetail>();
        detail.audio = detail.gameObject.AddComponent<AudioSource>();
        detail.setaritem(Manager.ARItems[0]);
        var plays = new Action[] { detail.animalCh, detail.animalEn, detail.animalCyclopedoia, detail.animalComm, detail.animalStory };
        var names = new[] { "mouse_cn", "mouse_en", "mouse_cyclopedia", "mouse_common", "mouse_story" };
        for (int i = 0; i < plays.Length; i++)
        {
            plays[i]();
            Assert.True(detail.audio.isPlaying && detail.audio.clip.name == names[i], names[i]);
        }
        detail.stopAudio();
        Assert.False(detail.audio.isPlaying);
    }
}
