/*
 * Splits an item collection into fixed-size pages and shows one page at a time under a 1-based
 * page number. Assigning ItemsSource or changing ItemsPerPage rebuilds every page in GeneratePages
 * and returns to page 1. The click handlers only move between prebuilt pages, clamping the number
 * to the existing range.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Ralsanix.Common.Infrastructure {
  /// <summary>
  ///   Interaktionslogik für DataPager.xaml
  /// </summary>
  public partial class DataPager : BaseUserControl {
    /// <summary>
    /// Equals lstPages.Count after each rebuild and serves as the highest page number.
    /// </summary>
    private int pageCount = 0;
    private ObservableCollection<ObservableCollection<object>> lstPages;
    private int mItemsPerPage = 20;
    private ObservableCollection<object> mCurrentPage;
    private ObservableCollection<object> mItemsSource;
    private int mCurrentPageNumber;

    public DataPager() {
      InitializeComponent();
      // ItemsSource is still null here, so this returns at once, leaving page number 0.
      GeneratePages();
    }
    /// <summary>
    ///   Gets or sets the current page.
    /// </summary>
    /// <value>The current page.</value>
    public ObservableCollection<object> CurrentPage {
      get { return mCurrentPage; }
      set {
        mCurrentPage = value;
        NotifyPropertyChange("CurrentPage");
      }
    }
    /// <summary>
    ///   Gets or sets the items source.
    /// </summary>
    /// <value>The items source.</value>
    public ObservableCollection<object> ItemsSource {
      get { return mItemsSource; }
      set {
        mItemsSource = value;
        // Raises no notification itself; the rebuild resets the view to page 1.
        GeneratePages();
      }
    }
    /// <summary>
    ///   Gets or sets the current page number.
    /// </summary>
    /// <value>The current page number.</value>
    public int CurrentPageNumber {
      get { return mCurrentPageNumber; }
      set {
        mCurrentPageNumber = value;
        NotifyPropertyChange("CurrentPageNumber");
      }
    }
    /// <summary>
    ///   Gets or sets the items per page.
    /// </summary>
    /// <value>The items per page.</value>
    public int ItemsPerPage {
      get { return mItemsPerPage; }
      set {
        // An unchanged size skips the rebuild, which would otherwise jump back to page 1.
        if (value == mItemsPerPage) {
          return;
        }
        mItemsPerPage = value;
        NotifyPropertyChange("ItemsPerPage");
        GeneratePages();
      }
    }

    private void FirstPage_Click(object sender, System.Windows.RoutedEventArgs e) {
      if (lstPages == null || lstPages.Count == 0) return;
      CurrentPage = lstPages[0];
      CurrentPageNumber = 1;
    }

    private void PreviousPage_Click(object sender, System.Windows.RoutedEventArgs e) {
      if (lstPages != null && lstPages.Count != 0) {
        // Clamped before the lookup: page 3 gives 2, and page 1 gives max(1, 0) = 1.
        CurrentPageNumber = Math.Max(1, Math.Min(pageCount, CurrentPageNumber - 1));
        CurrentPage = lstPages[CurrentPageNumber - 1];
      }
    }

    private void NextPage_Click(object sender, System.Windows.RoutedEventArgs e) {
      if (lstPages != null && lstPages.Count != 0) {
        // With 3 pages, page 3 stays 3 instead of indexing past the end.
        CurrentPageNumber = Math.Min(pageCount, Math.Max(1, CurrentPageNumber + 1));
        CurrentPage = lstPages[CurrentPageNumber - 1];
      }
    }

    private void LastPage_Click(object sender, System.Windows.RoutedEventArgs e) {
      if (lstPages == null || lstPages.Count == 0) return;
      CurrentPage = lstPages[pageCount - 1];
      CurrentPageNumber = pageCount;
    }

    private void GoPage_Click(object sender, System.Windows.RoutedEventArgs e) {
      if (lstPages != null && lstPages.Count != 0) {
        // Pulls the number into 1..Count first: with 3 pages, 7 becomes 3 and 0 becomes 1.
        if (lstPages.Count < CurrentPageNumber) {
          CurrentPageNumber = lstPages.Count;
        }
        if (CurrentPageNumber < 1) {
          CurrentPageNumber = 1;
        }
        CurrentPage = lstPages[CurrentPageNumber - 1];
      }
    }
    /// <summary>
    ///   Generates the pages.
    /// </summary>
    private void GeneratePages() {
      if (ItemsSource == null) return;
      // Rounds up so a partial last page counts: 45 items at 20 per page gives 3 pages of 20, 20
      // and 5.
      pageCount = (int)Math.Ceiling((ItemsSource.Count / (double)ItemsPerPage));
      lstPages = new ObservableCollection<ObservableCollection<object>>();
      for (int i = 0; i < pageCount; i++) {
        ObservableCollection<object> tmpPageItems = new ObservableCollection<object>();
        for (int j = 0; j < ItemsPerPage; j++) {
          // Only the final page ends early, once the flat index passes the last item.
          if (i * ItemsPerPage + j > ItemsSource.Count - 1) break;
          tmpPageItems.Add(ItemsSource[i * ItemsPerPage + j]);
        }
        lstPages.Add(tmpPageItems);
      }

      // An empty source yields no pages, so CurrentPage is cleared and the number set to 0.
      if (lstPages.Count > 0) {
        CurrentPage = lstPages[0];
        CurrentPageNumber = 1;
      } else {
        CurrentPage = null;
        CurrentPageNumber = 0;
      }
    }
  }
}
