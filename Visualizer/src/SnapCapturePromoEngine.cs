/*
 * Decides when to show a promotional overlay view, picks which of its two messages is visible, and
 * animates it in and out. The constructor wires the view's dismiss callback and loads the saved
 * first-launch and first-scan-mode flags and the scan counter from the per-user registry. Each
 * ShowViewIf method checks its condition, switches the message containers, schedules the
 * slide-and-fade-in, and writes its state back, so one-time prompts stay dismissed across runs.
 * Dismissal fades the view out and can open a web page.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    class SnapCapturePromoEngine
    {
        /// <summary>
        /// Member names, through ToString(), are the registry value names, so renaming a member
        /// orphans the stored value.
        /// </summary>
        private enum MyRegKeys
        {
            SnapCaptureOCR_Promo_FirstLaunch,
            SnapCaptureOCR_Promo_FirstEnterScanMode,
            SnapCaptureOCR_Promo_ScanDocCounting
        }

        private string m_RegPath = @"Software\DORMETRO\Visualizer";

        /// <summary>
        /// These defaults apply when the key or a value is absent.
        /// </summary>
        private bool m_IsFirstLaunch = true;
        private bool m_IsFirstEnterScanMode = true;
        /// <summary>
        /// Not persisted, so the count-based prompt can fire at most once per engine instance.
        /// </summary>
        private bool m_HasOccurredScanDocPromo = false;

        private int m_ScanDocCounting = 0;

        private SnapCapturePromoView m_View;

        public SnapCapturePromoEngine(SnapCapturePromoView view)
        {
            m_View = view;
            // Wired before the registry read so dismissal works even when the early return below
            // is taken.
            m_View.m_OnDismissDelegate = new SnapCapturePromoView.OnDismissDelegate(OnDismissView);

            RegistryKey regOpenSubKey = Registry.CurrentUser.OpenSubKey(m_RegPath);
            // On a first run the key does not exist yet, and the defaults stand.
            if (regOpenSubKey == null) return;

            object regValue = regOpenSubKey.GetValue(MyRegKeys.SnapCaptureOCR_Promo_FirstLaunch.ToString());
            if (regValue != null)
            {
                // Bools are written with SetValue as the strings "True"/"False", which
                // Convert.ToBoolean parses back; any other string throws FormatException.
                m_IsFirstLaunch = Convert.ToBoolean(regValue);
            }

            regValue = regOpenSubKey.GetValue(MyRegKeys.SnapCaptureOCR_Promo_FirstEnterScanMode.ToString());
            if (regValue != null)
            {
                m_IsFirstEnterScanMode = Convert.ToBoolean(regValue);
            }

            regValue = regOpenSubKey.GetValue(MyRegKeys.SnapCaptureOCR_Promo_ScanDocCounting.ToString());
            if (regValue != null)
            {
                m_ScanDocCounting = Convert.ToInt32(regValue);
            }
        }

        private void OnDismissView(bool shouldLearnMore)
        {
            // Starts the fade-out at once; the browser launch below does not wait for it.
            this.HideViewAfter(0/*second*/);

            if (shouldLearnMore)
            {
                // Process.Start opens the address with the shell's default handler.
                Process.Start("https://www.vendor.example/promote/snapcaptureocr");
            }
        }

        public void ShowViewIfFirstLaunch()
        {
            if (m_IsFirstLaunch)
            {
                // Cleared before writing, so false is stored and the prompt is skipped on later
                // launches.
                m_IsFirstLaunch = false;

                m_View.MessageContainer_Promo_App.Visibility = Visibility.Visible;
                m_View.MessageContainer_Promo_Scan.Visibility = Visibility.Hidden;
                
                // Returns immediately because ShowViewAfter is async void, so the registry write
                // below happens before the view appears.
                this.ShowViewAfter(5/*second*/);

                // Creates the key if missing and opens it writable.
                RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(m_RegPath, true);
                registryKey.SetValue(MyRegKeys.SnapCaptureOCR_Promo_FirstLaunch.ToString(), m_IsFirstLaunch);
            }
        }

        public void ShowViewIfFirstEnterScanMode()
        {
            if (m_IsFirstEnterScanMode)
            {
                m_IsFirstEnterScanMode = false;

                m_View.MessageContainer_Promo_App.Visibility = Visibility.Hidden;
                m_View.MessageContainer_Promo_Scan.Visibility = Visibility.Visible;

                this.ShowViewAfter(0/*second*/);

                RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(m_RegPath, true);
                registryKey.SetValue(MyRegKeys.SnapCaptureOCR_Promo_FirstEnterScanMode.ToString(), m_IsFirstEnterScanMode);
            }
        }

        /// <summary>
        /// Example: with 7 loaded from the registry, the third call in this run reaches 10, shows
        /// the prompt and resets to 0. After that the counter keeps growing and is saved, and it
        /// can trigger again in the next run.
        /// </summary>
        public void ShowViewIfScanDocExceededTimes()
        {
            m_ScanDocCounting++;

            if ((!m_HasOccurredScanDocPromo) && (m_ScanDocCounting >= 10))
            {
                m_ScanDocCounting = 0;
                m_HasOccurredScanDocPromo = true;

                m_View.MessageContainer_Promo_App.Visibility = Visibility.Hidden;
                m_View.MessageContainer_Promo_Scan.Visibility = Visibility.Visible;
                
                this.ShowViewAfter(0/*second*/);
            }

            RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(m_RegPath, true);
            registryKey.SetValue(MyRegKeys.SnapCaptureOCR_Promo_ScanDocCounting.ToString(), m_ScanDocCounting);
        }

        public void ShowView(double seconds)
        {
            this.ShowViewAfter(seconds);
        }

        /// <summary>
        /// When called from the UI thread, the await resumes there, which the view property changes
        /// require.
        /// </summary>
        private async void ShowViewAfter(double seconds)
        {
            await Task.Delay(TimeSpan.FromSeconds(seconds));

            SnapCapturePromoView myView = m_View;
            myView.Visibility = Visibility.Visible;

            // Slides down from above by animating the Y of the view's RenderTransform, which must
            // be a TranslateTransform or Begin fails.
            DoubleAnimation fAni = new DoubleAnimation
            {
                From = -myView.Height - 50,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };

            DoubleAnimation opacityAni = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(0.5))
            };

            Storyboard sb = new Storyboard();
            sb.Children.Add(fAni);
            sb.Children.Add(opacityAni);

            Storyboard.SetTarget(fAni, myView);
            Storyboard.SetTarget(opacityAni, myView);
            Storyboard.SetTargetProperty(fAni, new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
            Storyboard.SetTargetProperty(opacityAni, new PropertyPath("(UIElement.Opacity)"));

            sb.Begin();
        }

        /// <summary>
        /// The delay is fixed at zero regardless of seconds.
        /// </summary>
        private async void HideViewAfter(double seconds)
        {
            await Task.Delay(TimeSpan.FromSeconds(0));

            SnapCapturePromoView myView = m_View;
            // Made visible so the fade runs on a shown element.
            myView.Visibility = Visibility.Visible;

            DoubleAnimation hideAni = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.3))
            };

            Storyboard sbForHide = new Storyboard();
            sbForHide.Children.Add(hideAni);

            Storyboard.SetTarget(hideAni, myView);
            Storyboard.SetTargetProperty(hideAni, new PropertyPath("(UIElement.Opacity)"));

            sbForHide.Begin();

            // The wait outlasts the 0.3 s fade before hiding; a show started inside this window is
            // hidden again by the next line.
            await Task.Delay(TimeSpan.FromSeconds(0.8));
            myView.Visibility = Visibility.Hidden;
        }
    }
}
