/*
 * These tests cover start-up. The Start scene copies the shipped item list into the save folder
 * and keeps an existing copy. The library hands its one local item to the browser. The app still
 * starts with no reachable server. A download from a shop row saves the files and the list, and is
 * counted by the resource server.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests : AppTest
{
    /// <summary>
    /// The first start copies the shipped list byte for byte. After the saved copy is overwritten
    /// with "kept", a second start leaves it as it is, and StartButton then opens Main.
    /// </summary>
    [Fact]
    public void FirstStartCopiesTheShippedListOnceThenOpensMain()
    {
        SceneManager.LoadScene("Start");
        RunUntil(() => File.Exists(Saved + "ARListJson.json"));
        Assert.Equal(File.ReadAllText(Application.streamingAssetsPath + "/AB/ARListJson.json"), File.ReadAllText(Saved + "ARListJson.json"));
        File.WriteAllText(Saved + "ARListJson.json", "kept");
        SceneManager.LoadScene("Start");
        Frames(5);
        Assert.Equal("kept", File.ReadAllText(Saved + "ARListJson.json"));
        Tap("StartButton");
        Assert.Equal("Main", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void TheLibraryLoadsTheLocalListAndHandsItToTheBrowser()
    {
        OpenMain();
        // At start only arId 1 is local, and its name, model and title reach the browser.
        Assert.Equal(new[] { 1 }, Manager.ARItems.Select(i => i.arId));
        Assert.Equal("老鼠", Browser.CurrentARItem.name);
        Assert.Equal("mouse(Clone)", Model());
        Assert.Equal("老鼠", TextOf("Title"));
    }

    [Fact]
    public void WithNoServerTheAppStartsAndShowsItsLocalItem()
    {
        // Binding to port 0 lets the system pick a free loopback port. Stopping the listener
        // leaves nothing listening on it.
        var closed = new TcpListener(IPAddress.Loopback, 0);
        closed.Start();
        int port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        // The app runs as its own process with a separate data root. A script on standard input
        // waits, taps StartButton, prints the screen and quits. The printed screen must show the
        // mouse model and its title, with no exception.
        var start = new ProcessStartInfo("dotnet", "Example.dll " + Root + "/offline")
        {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true,
            StandardOutputEncoding = System.Text.Encoding.UTF8,
        };
        // The http_proxy variable points web traffic at the closed port, so requests made through
        // it cannot connect.
        start.Environment["http_proxy"] = "http://127.0.0.1:" + port;
        using var app = Process.Start(start);
        app.StandardInput.Write("wait 1\ntap StartButton\nwait 1\nscreen\nquit\n");
        app.StandardInput.Close();
        string output = app.StandardOutput.ReadToEnd();
        app.WaitForExit();
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("  mouse(Clone)", output);
        Assert.Contains("Title \"老鼠\"", output);
    }

    [Fact]
    public void DownloadFromARowSavesTheFilesAndTheListAndReportsIt()
    {
        OpenMain();
        // The server's count for item 3 is read first, so the check is relative to earlier tests.
        // RunUntil is used because the report can arrive after the files are saved.
        int before = ResourceServer.Downloads.GetValueOrDefault(3);
        DownloadFromShop("小猫");
        Assert.True(File.Exists(Saved + "/bundles/3.ab") && File.Exists(Saved + "/targets/3.png"));
        Assert.Contains(SavedList(), i => i.arId == 3);
        RunUntil(() => ResourceServer.Downloads.GetValueOrDefault(3) == before + 1);
        Frames(1);
        // IndexOf gives a zero-based position, and adding one turns it into the row index passed
        // to Get. The cat's row icon must then show "downloaded".
        int row = Array.IndexOf(RowNames(), "小猫") + 1;
        Assert.Equal("downloaded", Get<UnityEngine.UI.Image>("RowIcon", row).sprite.name);
    }
}
