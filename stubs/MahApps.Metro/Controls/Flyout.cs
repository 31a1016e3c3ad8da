// Stand-in for MahApps.Metro.Controls.Flyout (MahApps.Metro is not served here): a panel shown at
// one edge of the window while IsOpen, which can close itself after AutoCloseInterval ms.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Edge of the window a <see cref="Flyout"/> is docked to.
    /// </summary>
    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// Content panel docked to one window edge, visible only while <see cref="IsOpen"/>.
    /// </summary>
    public class Flyout : ContentControl
    {
        /// <summary>Identifies the <see cref="IsOpen"/> property.</summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        /// <summary>Identifies the <see cref="Position"/> property.</summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(nameof(Position), typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left));

        /// <summary>Identifies the <see cref="IsAutoCloseEnabled"/> property.</summary>
        public static readonly DependencyProperty IsAutoCloseEnabledProperty =
            DependencyProperty.Register(nameof(IsAutoCloseEnabled), typeof(bool), typeof(Flyout), new PropertyMetadata(false));

        /// <summary>Identifies the <see cref="AutoCloseInterval"/> property.</summary>
        public static readonly DependencyProperty AutoCloseIntervalProperty =
            DependencyProperty.Register(nameof(AutoCloseInterval), typeof(long), typeof(Flyout), new PropertyMetadata(5000L));

        private readonly DispatcherTimer autoCloseTimer = new DispatcherTimer();

        static Flyout()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Flyout), new FrameworkPropertyMetadata(typeof(Flyout)));
        }

        /// <summary>
        /// Creates a closed flyout.
        /// </summary>
        public Flyout()
        {
            autoCloseTimer.Tick += (s, e) =>
            {
                autoCloseTimer.Stop();
                IsOpen = false;
            };
        }

        /// <summary>
        /// Whether the flyout is shown.
        /// </summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Window edge the flyout is docked to.
        /// </summary>
        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// Whether an opened flyout closes itself after <see cref="AutoCloseInterval"/>.
        /// </summary>
        public bool IsAutoCloseEnabled
        {
            get { return (bool)GetValue(IsAutoCloseEnabledProperty); }
            set { SetValue(IsAutoCloseEnabledProperty, value); }
        }

        /// <summary>
        /// Time in milliseconds an opened flyout stays open when auto close is enabled.
        /// </summary>
        public long AutoCloseInterval
        {
            get { return (long)GetValue(AutoCloseIntervalProperty); }
            set { SetValue(AutoCloseIntervalProperty, value); }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Flyout flyout = (Flyout)d;
            flyout.autoCloseTimer.Stop();
            if ((bool)e.NewValue && flyout.IsAutoCloseEnabled && flyout.AutoCloseInterval > 0)
            {
                flyout.autoCloseTimer.Interval = TimeSpan.FromMilliseconds(flyout.AutoCloseInterval);
                flyout.autoCloseTimer.Start();
            }
        }
    }
}
