/*
 * Lets several callers share one wait indicator through integer keys: Wait and WaitAdd record keys
 * and show it, Release hides it only once no key is left, and Wait and Cancel discard all earlier
 * keys.
 */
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

        List<int> waitKeys = new List<int>();

        public void Wait()
        {
            waitKeys.Clear();
            Show();
        }

        public void Cancel()
        {
            waitKeys.Clear();
            Hide();
        }

        public void Wait(int key)
        {
            waitKeys.Clear();
            waitKeys.Add(key);
            Show();
        }

        public void WaitAdd(int key)
        {
            waitKeys.Add(key);
            Show();
        }

        public void Release(int key)
        {
            // Remove drops only one copy, so a key added twice needs two releases.
            waitKeys.Remove(key);
            if(waitKeys.Count == 0)
            {
                Hide();
            }
        }
    }
}
