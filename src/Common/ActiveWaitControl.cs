using System.Collections.Generic;
using System.Windows;

namespace Common
{
    public class ActiveWaitControl : WaitControl
    {
        public override void ControlLoaded(object sender, RoutedEventArgs e)
        {
            BG.Visibility = Visibility.Collapsed;
        }

        List<int> wlist = new List<int>();

        public void Wait()
        {
            wlist.Clear();
            Show();
        }

        public void Cancel()
        {
            wlist.Clear();
            Hide();
        }

        public void Wait(int key)
        {
            wlist.Clear();
            wlist.Add(key);
            Show();
        }

        public void WaitAdd(int key)
        {
            wlist.Add(key);
            Show();
        }

        public void Release(int key)
        {
            wlist.Remove(key);
            if(wlist.Count == 0)
            {
                Hide();
            }
        }
    }
}
