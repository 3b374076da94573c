/*
 * Horizontal carousel of function buttons that rotates endlessly. refreshFuncBtn rebuilds the
 * funcBtns panel in rotated order, starting with the button just before nowFirstIndex. It then
 * shifts the panel left by that button's width so the button sits hidden off the left edge. A
 * scroll click animates the margin by one button width over 0.3 s. On completion, nowFirstIndex
 * moves one step modulo totalFuncNum and the panel is rebuilt, so every step ends in a fresh
 * layout. Holding a scroll button repeats the step on a timer, and a click on a function button
 * passes its Tag to changeFunc.
 */
using com.dormetro.windows.CustomControlKit;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Automation;
using System.Windows.Automation.Peers;

namespace com.dormetro.windows.Visualizer {
    /// <summary>
    /// FunctionListUI_2.xaml 的互動邏輯
    /// </summary>
    public partial class FunctionListUI_2 : System.Windows.Controls.UserControl {
        /// <summary>
        /// Index into funcBtn of the leftmost visible button, kept in 0..totalFuncNum-1 by the
        /// completion handlers.
        /// </summary>
        int nowFirstIndex = 0;
        UIElement[] funcBtn;
        DispatcherTimer scrollRightTimer, scrollLeftTimer;
        /// <summary>
        /// Function btn 總數量
        /// </summary>
        int totalFuncNum = 11;
        private delegate void NoArgDelegate();
        public delegate void delechangeFunc(string funcName);
        /// <summary>
        /// Receives the clicked button's Tag string. While it is null, function clicks do nothing.
        /// </summary>
        public delechangeFunc changeFunc = null;

        public FunctionListUI_2() {
            InitializeComponent();
        }
        public void refreshPager() {

        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e) {

        }

        private void tryScrollLeft_Click(object sender, RoutedEventArgs e) {
            Storyboard sb = new Storyboard();

            ThicknessAnimation ta = new ThicknessAnimation();
            ta.BeginTime = new TimeSpan(0);
            ta.SetValue(Storyboard.TargetNameProperty, "funcBtns");
            Storyboard.SetTargetProperty(ta, new PropertyPath(MarginProperty));
            ta.From = funcBtns.Margin;

            // Children[0] is the hidden predecessor. Subtracting the negated width of
            // Children[Count - 2] moves the margin right. For example, a margin of -80 with an
            // 80-wide button goes to 0, revealing Children[0] when buttons are equal in width.
            double nextFirstFuncWidth = -(funcBtns.Children[funcBtns.Children.Count - 2] as Control).ActualWidth;
            double toValueLeft = funcBtns.Margin.Left - nextFirstFuncWidth;

            ta.To = new Thickness(toValueLeft, 0, 0, 0);
            ta.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            sb.Children.Add(ta);
            sb.Completed += Sb_Completed2;
            sb.Begin(this);
            
        }

        private void tryScrollRight_Click(object sender, RoutedEventArgs e) {
            Storyboard sb = new Storyboard();

            ThicknessAnimation ta = new ThicknessAnimation();
            ta.BeginTime = new TimeSpan(0);
            ta.SetValue(Storyboard.TargetNameProperty, "funcBtns");
            Storyboard.SetTargetProperty(ta, new PropertyPath(MarginProperty));
            ta.From = funcBtns.Margin;

            // Children[1] is the first visible button, so the margin moves left by its width. For
            // example, -80 with an 80-wide button goes to -160, sliding that button off the edge.
            double nextFirstFuncWidth = -(funcBtns.Children[1] as Control).ActualWidth;
            double toValueLeft = funcBtns.Margin.Left + nextFirstFuncWidth;

            ta.To = new Thickness(toValueLeft, 0, 0, 0);
            ta.Duration = new Duration(TimeSpan.FromSeconds(0.3));
            sb.Children.Add(ta);
            sb.Completed += Sb_Completed;
            sb.Begin(this);
        }

        /// <summary>
        /// This step wraps the index: with 11 buttons, 10 becomes 11 % 11 = 0.
        /// </summary>
        private void Sb_Completed(object sender, EventArgs e) {
            nowFirstIndex++;
            nowFirstIndex = nowFirstIndex % totalFuncNum;
            refreshFuncBtn();
        }

        /// <summary>
        /// This step wraps the index the other way: 0 becomes -1, and adding 11 gives 10.
        /// </summary>
        private void Sb_Completed2(object sender, EventArgs e) {
            nowFirstIndex--;
            if(nowFirstIndex < 0) {
                nowFirstIndex += totalFuncNum;
            }

            nowFirstIndex = nowFirstIndex % totalFuncNum;
            refreshFuncBtn();
        }

        private void funcButton_Click(object sender, RoutedEventArgs e) {
            // The sender must be an ICImageButton carrying a non-null Tag.
            if (changeFunc != null) changeFunc((sender as ICImageButton).Tag.ToString());
        }

        private void refreshFuncBtn() {
            // A UIElement can have only one visual parent, so the panel is cleared before the same
            // buttons are re-added in a new order.
            funcBtns.Children.Clear();

            funcBtn = new UIElement[]{
                snapFunc,
                recordFunc,
                liveBroadcastFunc,
                slowMotionFunc,
                timeLapseFunc,
                stopMotionFunc,
                textToSpeechFunc,
                maskingFunc,
                magnifierFunc,
                qrcodeFunc,
                scanDocFunc
            };
            totalFuncNum = 11;

            // Version 6.1 selects the 10-button list without liveBroadcastFunc. funcBtn and
            // totalFuncNum are set together, so the loops below can use either as the bound.
            Boolean is6_1 = (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1) ? true : false;
            if (is6_1) {
                funcBtn = new UIElement[]{
                snapFunc,
                recordFunc,
                slowMotionFunc,
                timeLapseFunc,
                stopMotionFunc,
                textToSpeechFunc,
                maskingFunc,
                magnifierFunc,
                qrcodeFunc,
                scanDocFunc
            };
                totalFuncNum = 10;
            }
            // This is the predecessor of nowFirstIndex, wrapping around. nowFirstIndex 0 with 11
            // buttons gives 10, so the order is 10,0,1,…,9. nowFirstIndex 3 gives 2, so the order
            // is 2,…,10,0,1.
            int lastBtnIndex = (nowFirstIndex - 1 + funcBtn.Length) % funcBtn.Length;
            for (int i = lastBtnIndex; i < totalFuncNum; i++) { // 先增加 "最後一"個function button，讓 button 顯示不出來
                (funcBtn[i] as Control).Margin = new Thickness(0);
                funcBtns.Children.Add(funcBtn[i]);
            
            }
            for (int i = 0; i < lastBtnIndex; i++) {
                (funcBtn[i] as Control).Margin = new Thickness(0);
                funcBtns.Children.Add(funcBtn[i]);
            }

            scrollViewer.ScrollToHorizontalOffset(0);

            Storyboard sb = new Storyboard();

            ThicknessAnimation ta = new ThicknessAnimation();
            ta.BeginTime = new TimeSpan(0);
            ta.SetValue(Storyboard.TargetNameProperty, "funcBtns");
            Storyboard.SetTargetProperty(ta, new PropertyPath(MarginProperty));
            ta.From = new Thickness(0, 0, 0, 0);

            // A zero-duration animation sets the margin to minus the width of Children[0] at once.
            // Because the animation holds its end value, funcBtns.Margin read by the scroll
            // handlers returns this offset.
            double nextFirstFuncWidth = -(funcBtns.Children[0] as Control).ActualWidth;
            double toValueLeft = 0 + nextFirstFuncWidth;

            ta.To = new Thickness(toValueLeft, 0, 0, 0);
            ta.Duration = new Duration(TimeSpan.FromSeconds(0));
            sb.Children.Add(ta);

            sb.Begin(this);
        }

        /// <summary>
        /// Maps a function name to its index in funcBtn, using totalFuncNum from the last refresh.
        /// On the 10-button list, names after liveBroadcast shift down one: "timeLapse" gives 4 or
        /// 3. There, "liveBroadcast" leaves the index unchanged, and unknown names give 0.
        /// </summary>
        public void setNowFirstIndex(String preferIndexStart) { //如果從別的頁面選了一個功能使用，回來時此清單要回到此功能
            if (preferIndexStart == "snap") {
                nowFirstIndex = 0;
            } else if (preferIndexStart == "record") {
                nowFirstIndex = 1;
            } else if (preferIndexStart == "liveBroadcast") {
                if(totalFuncNum == 11) {
                    nowFirstIndex = 2;
                } else if (totalFuncNum == 10) {
                }
            } else if (preferIndexStart == "slowMotion") {
                nowFirstIndex = 3;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 2;
                }
            } else if (preferIndexStart == "timeLapse") {
                nowFirstIndex = 4;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 3;
                }
            } else if (preferIndexStart == "stopMotion") {
                nowFirstIndex = 5;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 4;
                }
            } else if (preferIndexStart == "textToSpeech") {
                nowFirstIndex = 6;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 5;
                }
            } else if (preferIndexStart == "masking") {
                nowFirstIndex = 7;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 6;
                }
            } else if (preferIndexStart == "magnifier") {
                nowFirstIndex = 8;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 7;
                }
            } else if (preferIndexStart == "qrcode") {
                nowFirstIndex = 9;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 8;
                }
            } else if (preferIndexStart == "scanDoc") {
                nowFirstIndex = 10;
                if (totalFuncNum == 10) {
                    nowFirstIndex = 9;
                }
            } else {
                nowFirstIndex = 0;
            }
            refreshFuncBtn();
        }

        ///UserControl被隱藏或顯示時，重論function btn
        private void FunctionListUI_2_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Rebuilding on every show or hide makes the list reflect any index set while it was
            // away.
            refreshFuncBtn();
        }

        //#################### 滑鼠按下按鈕時，持續滾動
        private void tryScrollRight_MouseDown(object sender, MouseButtonEventArgs e) {
            // Each tick repeats a right step. The 400 ms interval exceeds the 0.3 s slide, so each
            // animation and rebuild finishes before the next begins.
            scrollRightTimer = new DispatcherTimer();
            scrollRightTimer.Tick += new EventHandler(ScrollRightTimer_Tick);
            scrollRightTimer.Interval = new TimeSpan(0, 0, 0, 0, 400);
            scrollRightTimer.Start();
        }
        private void ScrollRightTimer_Tick(object sender, EventArgs e) {
            tryScrollRight_Click(null, null);
        }
        private void tryScrollRight_MouseLeave(object sender, MouseEventArgs e) {
            // Leaving the button stops repeating as well as releasing it, so scrolling ends even
            // if the mouse is released elsewhere.
            if (scrollRightTimer != null) scrollRightTimer.Stop();
        }
        private void tryScrollRight_MouseUp(object sender, MouseButtonEventArgs e) {
            if (scrollRightTimer != null) scrollRightTimer.Stop();
        }

        private void tryScrollLeft_MouseDown(object sender, MouseButtonEventArgs e) {
            // Mirrors the right-scroll timer, repeating left steps every 400 ms until mouse up or
            // leave.
            scrollLeftTimer = new DispatcherTimer();
            scrollLeftTimer.Tick += new EventHandler(ScrollLeftTimer_Tick);
            scrollLeftTimer.Interval = new TimeSpan(0, 0, 0, 0, 400);
            scrollLeftTimer.Start();
        }
        private void ScrollLeftTimer_Tick(object sender, EventArgs e) {
            tryScrollLeft_Click(null, null);
        }
        private void tryScrollLeft_MouseLeave(object sender, MouseEventArgs e) {
            if (scrollLeftTimer != null) scrollLeftTimer.Stop();
        }
        private void tryScrollLeft_MouseUp(object sender, MouseButtonEventArgs e) {
            if (scrollLeftTimer != null) scrollLeftTimer.Stop();
        }
    }
}
