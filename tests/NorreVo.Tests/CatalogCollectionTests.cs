/*
 * Checks that ObservableRangeCollection's range operations raise notifications a bound list view
 * can follow, by replaying each event onto a plain copy and comparing the copy with the
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Common;
using Xunit;

namespace NorreVo.Tests
{
    public class CatalogCollectionTests
    {
        // WPF の一覧と同じく、変更通知だけで写しを追う (範囲の通知と位置のない削除は受け付けない)
        [Fact]
        public void BoundListFollowsRangeChanges()
        {
            var items = new ObservableRangeCollection<string>();
            var shown = new List<string>();
            var changed = new List<string>();
            ((INotifyPropertyChanged)items).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            items.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    shown.Clear();
                    shown.AddRange(items);
                    return;
                }
                // Anything other than Reset is read as an add or remove of exactly one item at a
                // known index; a batched event or an index of -1 throws, which fails the test from
                // inside the range call.
                var list = e.Action == NotifyCollectionChangedAction.Add ? e.NewItems : e.OldItems;
                int index = e.Action == NotifyCollectionChangedAction.Add ? e.NewStartingIndex : e.OldStartingIndex;
                if (list.Count != 1 || index < 0)
                    throw new NotSupportedException();
                if (e.Action == NotifyCollectionChangedAction.Add)
                    shown.Insert(index, (string)list[0]);
                else
                    shown.RemoveAt(index);
            };

            items.ReplaceRange(new[] { "a", "b" });
            items.AddRange(new[] { "c", "d", "e" });
            Assert.Equal(items, shown);
            Assert.Contains("Count", changed);

            // From a, b, c, d, e, per-item removes must report b at 1 and then d at 2, its index
            // once b is gone.
            items.RemoveRange(new[] { "b", "d" });
            Assert.Equal(new[] { "a", "c", "e" }, shown);
        }
    }
}
