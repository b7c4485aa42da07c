/*
 * Starts the Avalonia app under the classic desktop lifetime, configured with platform detection,
 * the Inter font and trace logging.
 */
using Avalonia;
using System;

namespace DorroRel;

class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp()
        .StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
