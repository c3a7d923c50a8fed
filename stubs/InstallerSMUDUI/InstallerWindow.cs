/*
 * Stand-in for the InstallerSMUDUI library, namespace InstallerUI: the setup window, here a plain
 * window built in code with a title, one status line, a progress bar and one button, in place of
 * the designed one. The button runs the action it was handed on a worker thread, progress arrives
 * from any thread, and the window shows when the action has ended.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using InstallerCommon;

namespace InstallerUI
{
    public class InstallerWindow : Window
    {
        private readonly TextBlock Status = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly ProgressBar Progress = new ProgressBar { Minimum = 0, Maximum = 100, Height = 16, Margin = new Thickness(0, 0, 0, 8) };
        private readonly Button StartButton = new Button { Padding = new Thickness(16, 4, 16, 4), HorizontalAlignment = HorizontalAlignment.Right };
        private Locale Locale;
        private Action Work;

        public InstallerWindow(Brand brand, string version)
        {
            Title = String.Format("{0} {1}", brand.ShortName, version);
            Width = 440;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        public void InitializeLocale(Locale locale)
        {
            Locale = locale;
        }

        public void InitializeUI()
        {
            Status.Text = Locale.GetString("Window_Ready");
            StartButton.Content = Locale.GetString("Window_Button");
            StartButton.Click += (sender, e) => Start();
            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(Status);
            panel.Children.Add(Progress);
            panel.Children.Add(StartButton);
            Content = panel;
        }

        public void InitializeDotNetInstaller(Action install)
        {
            Status.Text = Locale.GetString("Window_DotNet");
            Work = () => { install(); ShowProgress(Locale.GetString("Window_Done", 0), 100); };
        }

        public void InitializeInstaller(Func<int> install)
        {
            Work = () => ShowProgress(Locale.GetString("Window_Done", install()), 100);
        }

        public void ShowProgress(string text, int percent)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowProgress(text, percent)));
                return;
            }
            Status.Text = text;
            Progress.Value = percent;
        }

        private void Start()
        {
            StartButton.IsEnabled = false;
            ShowProgress(Locale.GetString("Window_Working"), 0);
            new Thread(() => Work()) { IsBackground = true }.Start();
        }
    }
}
