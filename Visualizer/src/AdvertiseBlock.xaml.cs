/*
 * Shows a randomly chosen advertisement (text, image and a link) that can only be dismissed once a
 * countdown has run. setCountDown fills in the content, hides the clickable dismiss region and
 * starts a timer. The timer's first tick stops it, shows the region and attaches the click
 * handler. Clicking the region collapses the whole control and detaches that handler. The link's
 * Tag holds the URL string that advLink_MouseDown opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using com.dormetro.windows.CustomControlKit;
using System.Diagnostics;
using System.Windows.Threading;

namespace com.dormetro.windows.Visualizer {
    /// <summary>
    /// AdvertiseBlock.xaml 的互動邏輯
    /// </summary>
    public partial class AdvertiseBlock : UserControl {



        /// <summary>
        /// Holds at most one countdown at a time, because setCountDown stops and replaces any
        /// earlier timer.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// The four images are built once per control and reused each time randomSetContent picks
        /// one.
        /// </summary>
        BitmapImage advImg_idoccam = new BitmapImage(new Uri("pack://application:,,,/image/advertisement/idoccam.png"));
        BitmapImage advImg_v4k = new BitmapImage(new Uri("pack://application:,,,/image/advertisement/v4k.png"));
        BitmapImage advImg_vzr = new BitmapImage(new Uri("pack://application:,,,/image/advertisement/vz-r.png"));
        BitmapImage advImg_vzx = new BitmapImage(new Uri("pack://application:,,,/image/advertisement/vz-x.png"));

        public AdvertiseBlock() {
            InitializeComponent();
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
            this.Visibility = System.Windows.Visibility.Collapsed;
            eventRegion.MouseDown -= Image_MouseDown;
        }

        /// <summary>
        /// sec is whole seconds, so setCountDown(5) makes the dismiss region appear about 5 seconds
        /// later.
        /// </summary>
        public void setCountDown(int sec) {
            randomSetContent();
            eventRegion.Visibility = Visibility.Collapsed;

            // Stopping the previous timer keeps a stale tick from revealing the region early after
            // a restart.
            if (dispatcherTimer != null) {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Interval = new TimeSpan(0, 0, sec);
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e) {
            // Stopping on the first tick makes the timer one-shot.
            dispatcherTimer.Stop();
            eventRegion.Visibility = Visibility.Visible;

            // Image_MouseDown removes this subscription again when it handles a click.
            eventRegion.MouseDown += Image_MouseDown;
        }

        /// <summary>
        /// 隨機貼入跳窗之廣告內容
        /// </summary>
        private void randomSetContent() {
            // Next(10) yields 0 to 9, so Idoccam gets 4 chances in 10 and each other ad gets 2.
            // For example, 5 selects v4k.
            int randomNum = new Random().Next(10);
            string choosetype = "Idoccam";
            if (randomNum >= 0 && randomNum <= 3) {
                choosetype = "Idoccam";
            } else if (randomNum >= 4 && randomNum <= 5) {
                choosetype = "v4k";
            } else if (randomNum >= 6 && randomNum <= 7) {
                choosetype = "vzr";
            } else if (randomNum >= 8 && randomNum <= 9) {
                choosetype = "vzx";
            }
            // Each branch reads its text and link from application resources, so those keys must
            // exist there.
            if (choosetype == "vzr") {
                advText.Text = App.Current.Resources["lang_adv_vzr_content"].ToString();
                advImg.Source = advImg_vzr;
                advLink.Tag = App.Current.Resources["lang_vzr_link"].ToString();
            } else if (choosetype == "v4k") {
                advText.Text = App.Current.Resources["lang_adv_v4k_content"].ToString();
                advImg.Source = advImg_v4k;
                advLink.Tag = App.Current.Resources["lang_v4k_link"].ToString();
            } else if (choosetype == "Idoccam") {
                advText.Text = App.Current.Resources["lang_adv_idoccam_content"].ToString();
                advImg.Source = advImg_idoccam;
                advLink.Tag = App.Current.Resources["lang_idoccam_link"].ToString();
            } else if (choosetype == "vzx") {
                advText.Text = App.Current.Resources["lang_adv_vzx_content"].ToString();
                advImg.Source = advImg_vzx;
                advLink.Tag = App.Current.Resources["lang_vzx_link"].ToString();
            }
        }

        private void advLink_MouseDown(object sender, MouseButtonEventArgs e) {
            // Tag holds the link string stored by randomSetContent, which is passed to the shell
            // to open.
            Process.Start(advLink.Tag.ToString());
        }


    }
}
