/*
 * Renders a result grid's title cell from three dependency properties. Button rows hide the text
 * and show the More and All buttons, which the item configures itself. Other rows show the text,
 * and a video filegroup also gets a thumbnail strip in grid column 1. That strip is created on
 * first use, reused by swapping its filegroup, and removed when a row no longer needs it. The Text
 * and Inlines callbacks copy their values straight into textBox1.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Selberex.Models;
using Selberex.Panes;
using System.Collections.Generic;
using Selberex.Thumbnails;

namespace Selberex.Views
{
    public partial class TitleView
    {
        public static readonly DependencyProperty ItemProperty =
            DependencyProperty.Register("Item", typeof(IModelDataGridItem), typeof(TitleView),
                new PropertyMetadata(null, ItemChangedCallback));

        /// <summary>
        /// Shares TextBox's Text property identifier rather than registering a new one; the
        /// callback mirrors each value into textBox1.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            TextBox.TextProperty.AddOwner(typeof(TitleView), new FrameworkPropertyMetadata(TextChangedCallback));

        public static readonly DependencyProperty InlinesProperty =
            DependencyProperty.Register("Inlines", typeof(IEnumerable<Inline>), typeof(TitleView),
                new PropertyMetadata(null, InlinesChangedCallback));

        private ThumbnailsTitleView _thumbnailsView;

        public TitleView()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public IEnumerable<Inline> Inlines
        {
            get { return (IEnumerable<Inline>)GetValue(InlinesProperty); }
            set { SetValue(InlinesProperty, value); }
        }

        public IModelDataGridItem Item
        {
            get { return (IModelDataGridItem)GetValue(ItemProperty); }
            set { SetValue(ItemProperty, value); }
        }

        private static void ItemChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var titleView = (TitleView)d;

            titleView.ItemChanged((IModelDataGridItem)e.NewValue);
        }

        private void ItemChanged(IModelDataGridItem newValue)
        {
            // A null item fails the type test and takes the regular branch, where it removes any
            // thumbnails.
            if (newValue is IButtonDataGridItem && ((IButtonDataGridItem)newValue).IsButton)
            {
                RemoveThumbnailsView();

                HandleButtonDataGridItem((IButtonDataGridItem)newValue);
            }
            else
            {
                textBox1.Visibility = Visibility.Visible;
                ButtonPanel.Visibility = Visibility.Hidden;

                HandleRegularDataGridItem(newValue);
            }
        }

        private void HandleRegularDataGridItem(IModelDataGridItem newValue)
        {
            var filegroupItem = newValue as FilegroupDataGridItem;

            // MediaType is read only after the cast succeeds, so a null item is never dereferenced
            // here.
            if (filegroupItem != null && newValue.MediaType == Filegroup.MediaTypeEnum.Video)
            {
                if (_thumbnailsView == null)
                {
                    // The column starts at zero width and is widened only while a strip is shown.
                    thumbnailGridColumn.Width = GridLength.Auto;

                    _thumbnailsView = new ThumbnailsTitleView
                    {
                        Filegroup = filegroupItem.Filegroup,
                        HorizontalAlignment = HorizontalAlignment.Stretch,
                        VerticalAlignment = VerticalAlignment.Stretch
                    };

                    Grid.SetColumn(_thumbnailsView, 1);

                    grid.Children.Add(_thumbnailsView);
                }
                else
                    _thumbnailsView.Filegroup = filegroupItem.Filegroup;
            }
            else
                RemoveThumbnailsView();
        }

        private void RemoveThumbnailsView()
        {
            if (_thumbnailsView != null)
            {
                // The width is collapsed before removal, so no empty gap remains.
                thumbnailGridColumn.Width = new GridLength(0);
                grid.Children.Remove(_thumbnailsView);

                _thumbnailsView = null;
            }
        }

        private void HandleButtonDataGridItem(IButtonDataGridItem newValue)
        {
            textBox1.Visibility = Visibility.Hidden;
            ButtonPanel.Visibility = Visibility.Visible;

            // The item wires its own behaviour onto the two buttons.
            newValue.ConfigureButton(buttonMore, buttonAll);
        }

        private static void TextChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var titleView = (TitleView)d;

            titleView.textBox1.Text = (string)e.NewValue;
        }

        private static void InlinesChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var titleView = (TitleView)d;

            // Old inlines are cleared first, so a null value leaves the text empty.
            titleView.textBox1.Inlines.Clear();

            if (e.NewValue != null)
            {
                titleView.textBox1.Inlines.AddRange((IEnumerable<Inline>)e.NewValue);
            }
        }
    }
}
