/*
 * Judges an email by comparing its sender address with its Reply-To address. A picked .eml file is
 * parsed with MimeKit, and its first addresses fill the two text boxes. The button's check is then
 * run directly, and because that check reads only the boxes, typed addresses are judged the same
 * way.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroRel;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private async void OpenEmailButton_Click(object? sender, RoutedEventArgs e)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "メールを選択",
            AllowMultiple = false,
            FileTypeFilter = new List<FilePickerFileType>
            {
                new FilePickerFileType("メールファイル")
                {
                    Patterns = new List<string> { "*.eml" }
                }
            }
        });

        // An empty selection, as when the picker is cancelled, leaves everything unchanged.
        if (files.Count == 0)
        {
            return;
        }

        await using var stream = await files[0].OpenReadAsync();
        MimeMessage message;
        try
        {
            message = await MimeMessage.LoadAsync(stream);
        }
        catch (FormatException)
        {
            // An empty or unparsable file leaves the boxes unchanged.
            ResultTextBlock.Text = "メールを読み込めませんでした";
            return;
        }

        var from = message.From.Mailboxes.FirstOrDefault()?.Address ?? "";
        // A missing Reply-To falls back to the sender, so that message is judged safe. With no
        // From either, both boxes stay empty and the check asks for input.
        var replyTo = message.ReplyTo.Mailboxes.FirstOrDefault()?.Address ?? from;

        FromTextBox.Text = from;
        ReplyToTextBox.Text = replyTo;

        CheckButton_Click(null, e);
    }

    private void CheckButton_Click(object? sender, RoutedEventArgs e)
    {
        string from = FromTextBox.Text ?? "";
        string replyTo = ReplyToTextBox.Text ?? "";

        if (string.IsNullOrWhiteSpace(from) || string.IsNullOrWhiteSpace(replyTo))
        {
            ResultTextBlock.Text = "メールアドレスを両方入力してください";
            return;
        }

        if (from.EndsWith(".ru", StringComparison.OrdinalIgnoreCase) ||
            from.EndsWith(".cn", StringComparison.OrdinalIgnoreCase) ||
            from.EndsWith(".kp", StringComparison.OrdinalIgnoreCase))
        {
            ResultTextBlock.Text = "判定結果：国別警告（警戒対象の国です）";
            return;
        }

        if (string.Equals(from, replyTo, StringComparison.OrdinalIgnoreCase))
        {
            ResultTextBlock.Text = "判定結果：安全";
        }
        else
        {
            ResultTextBlock.Text = "判定結果：警告（FromとReply-Toが違います）";
        }
    }
}
