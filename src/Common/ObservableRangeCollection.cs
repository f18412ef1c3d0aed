/*
 * Changes many items with one notification. Each bulk method edits the underlying Items list
 * directly, so no per-item events fire, and then raises Count, Item[] and a single Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Common
{
	/// <summary>   
	/// 複数の要素を一括で追加・削除ができるObservableCollection   
	/// </summary>   
	public class ObservableRangeCollection<T> : ObservableCollection<T>
	{
		public ObservableRangeCollection() : base()
		{
		}

		public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
		{
		}

		/// <summary>   
		/// 複数の要素を一括で追加する   
		/// </summary>   
		/// <param name="collection">追加する要素のコレクション</param>   
		public void AddRange(IEnumerable<T> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}

			// Items are appended in enumeration order. An empty sequence still raises the
			// notifications below.
			foreach (T item in collection)
			{
				Items.Add(item);
			}

			// CollectionChangedをシャロー処理にしないとDataGrid（ICollectionView）にはAddできない   
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>   
		/// 複数の要素を一括で削除する   
		/// </summary>   
		/// <param name="collection">削除する要素のコレクション</param>   
		public void RemoveRange(IEnumerable<T> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}

			foreach (T item in collection)
			{
				// Remove drops only the first equal occurrence, and items that are not in the
				// collection are ignored without error.
				Items.Remove(item);
			}
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public void Replace(T item)
		{
			// Leaves the collection holding only this one item.
			ReplaceRange(new T[] { item });
		}

		public void ReplaceRange(IEnumerable<T> collection)
		{
			if (collection == null)
			{
				throw new ArgumentNullException("collection");
			}
			// The null check runs before this, so a null argument throws without clearing the
			// current contents.
			Items.Clear();

			foreach (T item in collection)
			{
				Items.Add(item);
			}
			OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
