/*
 * Busy indicator that, while started, moves a LimeGreen fill across e1, e2 and e3 every 200
 * milliseconds using a DispatcherTimer, so its ticks run on the control's UI thread. Stop halts
 * the timer and clears all three.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace MagnetSearch
{
    /// <summary>
    /// RunningIndicator.xaml 的交互逻辑
    /// </summary>
    public partial class RunningIndicator : UserControl
    {
        int m_index = 0;

        DispatcherTimer m_timer;

        public RunningIndicator()
        {
            InitializeComponent();

            // The timer is only created here; nothing moves until Start is called.
            m_timer = new DispatcherTimer();
            m_timer.Interval = TimeSpan.FromMilliseconds(200);
            m_timer.Tick +=new EventHandler(m_timer_Tick);
        }

        void m_timer_Tick(object sender, EventArgs e)
        {
            // m_index advances before the check, so the first tick after construction lights e2 (1
            // % 3), then e3, then e1 at index 3. Stop does not reset m_index, so a restart
            // continues the cycle.
            m_index++;
            int mod = m_index % 3;
            switch (mod)
            {
                case 0:
                    e1.Fill = Brushes.LimeGreen;
                    e2.Fill = Brushes.Transparent;
                    e3.Fill = Brushes.Transparent;
                    break;
                case 1:
                    e1.Fill = Brushes.Transparent;
                    e2.Fill = Brushes.LimeGreen;
                    e3.Fill = Brushes.Transparent;
                    break;
                case 2:
                    e1.Fill = Brushes.Transparent;
                    e2.Fill = Brushes.Transparent;
                    e3.Fill = Brushes.LimeGreen;
                    break;
                default:
                    break;
            }
        }

        public void Start()
        {
            m_timer.Start();
        }

        public void Stop()
        {
            m_timer.Stop();
            e1.Fill = Brushes.Transparent;
            e2.Fill = Brushes.Transparent;
            e3.Fill = Brushes.Transparent;
        }
    }
}
