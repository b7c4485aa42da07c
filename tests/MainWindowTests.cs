/*
 * Drives the main window headlessly and checks what its result text says for typed or loaded
 * address pairs. TestApp starts the program's own builder on the headless platform with managed
 * dialogs, so the file picker opens as an owned window whose view model a test can steer. Check
 * fills both boxes and clicks the check button. Open writes a temporary mail file, picks or
 * cancels it through that picker, then polls until the result text changes.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Dialogs;
using Avalonia.Dialogs.Internal;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(DorroRel.Tests.TestApp))]

namespace DorroRel.Tests;

public class TestApp
{
    // The program's own builder; the managed picker is a window that a headless test can fill in.
    public static AppBuilder BuildAvaloniaApp() => Program.BuildAvaloniaApp()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions())
        .UseManagedSystemDialogs();
}

public class MainWindowTests
{
    private static MainWindow ShowWindow()
    {
        var window = new MainWindow();
        window.Show();
        return window;
    }

    /// <summary>
    /// Single throws unless exactly one button has this exact content, so a renamed or duplicated
    /// button fails the test here; the click event is raised directly, with no pointer input.
    /// </summary>
    private static void Click(MainWindow window, string content) =>
        window.GetLogicalDescendants().OfType<Button>().Single(b => (string?)b.Content == content)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// The same window is reused across calls, so each result overwrites the previous one.
    /// </summary>
    private static string Check(MainWindow window, string from, string replyTo)
    {
        window.FromTextBox.Text = from;
        window.ReplyToTextBox.Text = replyTo;
        Click(window, "判定する");
        return window.ResultTextBlock.Text!;
    }

    [AvaloniaFact]
    public void CheckGivesTheFourOutcomes()
    {
        var window = ShowWindow();
        Assert.Equal("メールアドレスを両方入力してください", Check(window, "a@example.com", " "));
        // The two addresses differ only in case, yet the country warning is expected, so that
        // check must come before the match check.
        Assert.Equal("判定結果：国別警告（警戒対象の国です）", Check(window, "a@mail.RU", "a@mail.ru"));
        // A difference only in letter case still counts as a match.
        Assert.Equal("判定結果：安全", Check(window, "A@Example.com", "a@example.com"));
        Assert.Equal("判定結果：警告（FromとReply-Toが違います）", Check(window, "a@example.com", "b@example.com"));
    }

    // Clicks 「メールを開く」 and picks a new mail.eml holding the given headers, or cancels the picker.
    private static async Task<MainWindow> Open(string headers, bool cancel = false)
    {
        // A fresh temporary folder per call keeps parallel tests from sharing one mail.eml.
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "mail.eml"), headers + "Subject: x\r\n\r\nbody\r\n");
        var window = ShowWindow();
        Click(window, "メールを開く");
        // Runs the click handler so the picker window exists before it is looked up.
        Dispatcher.UIThread.RunJobs();
        var picker = (ManagedFileChooserViewModel)window.OwnedWindows.Single()
            .GetLogicalDescendants().OfType<ManagedFileChooser>().Single().DataContext!;
        picker.Navigate(folder, "mail.eml");
        Dispatcher.UIThread.RunJobs();
        if (cancel) picker.Cancel(); else picker.Ok();
        // The mail is read off the UI thread; wait for the check to write its result.
        for (int i = 0; i < 100 && window.ResultTextBlock.Text == "判定結果"; i++)
            await Task.Delay(50);
        return window;
    }

    [AvaloniaFact]
    public async Task OpenFillsBothBoxesAndChecks()
    {
        var window = await Open("From: a@example.com\r\nReply-To: b@example.org\r\n");
        Assert.Equal("a@example.com", window.FromTextBox.Text);
        Assert.Equal("b@example.org", window.ReplyToTextBox.Text);
        Assert.Equal("判定結果：警告（FromとReply-Toが違います）", window.ResultTextBlock.Text);
    }

    [AvaloniaFact]
    public async Task OpenWithoutReplyToReusesFrom()
    {
        var window = await Open("From: a@example.com\r\n");
        Assert.Equal("a@example.com", window.ReplyToTextBox.Text);
        Assert.Equal("判定結果：安全", window.ResultTextBlock.Text);
    }

    [AvaloniaFact]
    public async Task CancelledOpenLeavesTheBoxes()
    {
        var window = await Open("From: a@example.com\r\n", cancel: true);
        Assert.Null(window.FromTextBox.Text);
        Assert.Equal("判定結果", window.ResultTextBlock.Text);
    }

    [AvaloniaFact]
    public async Task OpenOfAFileThatIsNoMailSaysSoAndLeavesTheBoxes()
    {
        // A file with no From header.
        var window = await Open("not a mail\r\n");
        Assert.Null(window.FromTextBox.Text);
        Assert.Equal("メールを読み込めませんでした", window.ResultTextBlock.Text);
    }
}
