/*
 * Shows a short message in a popup that fades in, stays visible, then fades out and closes itself.
 * Opening the popup calls Start, which fades the border in over 500 ms and starts a timer. The
 * timer's ticks run FadeOut, which switches to the UI thread. On the first tick it fades the
 * border out, and on the next tick it closes the popup and disposes the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace AppCore
{
    public partial class SilentNotification : UserControl
    {
        private System.Threading.Timer timer;

        public string Text
        {
            get { return txtItem.Text; }
            set { txtItem.Text = value; }
        }

        public bool IsOpen
        {
            get { return objPopup.IsOpen; }
            set { objPopup.IsOpen = value; }
        }

        private PageOrientation pageOrientationLocal = PageOrientation.Portrait;
        public PageOrientation PageOrientationLocal
        {
            get { return pageOrientationLocal; }
            set
            {
                pageOrientationLocal = value;
                // Orientation values are flags: any value with the Portrait bit gives a 480-pixel
                // border, and all others give 800.
                if ((value & PageOrientation.Portrait) == PageOrientation.Portrait)
                    objBorder.Width = 480;
                else
                    objBorder.Width = 800;
            }
        }

        public SilentNotification()
        {
            InitializeComponent();
            // The border stays hidden until Start fades it in.
            objBorder.Opacity = 0;
            txtItem.Text = "";
        }

        private void objPopup_Opened(object sender, System.EventArgs e)
        {
            Start();
        }

        public void Start()
        {
            objBorder.Opacity = 0;
            FadeIn();
            // The first tick comes after 2000 ms, then one every 800 ms, on a thread-pool thread.
            // With 500 ms fades, the message is fully shown from 500 ms, fades out between 2000
            // and 2500 ms, and the tick at 2800 ms closes the popup.
            timer = new System.Threading.Timer(new TimerCallback(TimeHandle), null, 2000, 800);
        }


        protected void TimeHandle(object item)
        {
            FadeOut();
        }

        private void FadeIn()
        {
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation();
            PropertyPath path = new PropertyPath("Opacity");
            animation.Duration = TimeSpan.FromMilliseconds(500);
            animation.To = 1;
            animation.From = 0;
            storyboard.Children.Add(animation);
            Storyboard.SetTargetProperty(animation, path);
            Storyboard.SetTarget(animation, objBorder);
            storyboard.AutoReverse = false;
            storyboard.Begin();
        }

        private void FadeOut()
        {
            try
            {
                // Timer callbacks arrive off the UI thread, so the method re-queues itself on the
                // dispatcher before touching objBorder or the popup.
                if (!(this.Dispatcher.CheckAccess()))
                    this.Dispatcher.BeginInvoke(new ThreadStart(FadeOut));
                else
                {

                    // Opacity is exactly 1 once the fade-in has finished. Any other value is taken
                    // to mean the fade-out has already run.
                    if (objBorder.Opacity == 1)
                    {
                        Storyboard storyboard = new Storyboard();
                        DoubleAnimation animation = new DoubleAnimation();
                        PropertyPath path = new PropertyPath("Opacity");
                        animation.Duration = TimeSpan.FromMilliseconds(500);
                        animation.To = 0;
                        animation.From = 1;
                        storyboard.Children.Add(animation);
                        Storyboard.SetTargetProperty(animation, path);
                        Storyboard.SetTarget(animation, objBorder);
                        storyboard.AutoReverse = false;
                        storyboard.Begin();
                    }
                    else
                    {
                        // Disposing stops further ticks, so each Start leads to one fade-out and
                        // one close.
                        timer.Dispose();
                        timer = null;
                        this.objPopup.IsOpen = false;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
