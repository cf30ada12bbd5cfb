using System;
using System.Linq;
using Android.StandIn;
using Xamarin.Forms;
using Xunit;

namespace HHDApp.Tests
{
    public static partial class Ui
    {
        /// <summary>Picks the item showing this text in the visible picker with this title, or beside the label with it.</summary>
        public static void Pick(string title, string item) => Phone.Run(() =>
        {
            var picker = Visible().OfType<Picker>().FirstOrDefault(p => p.Title == title) ?? InRowOf<Picker>(title);
            var index = picker.Items.IndexOf(item);
            Assert.True(index >= 0, "\"" + title + "\" offers no \"" + item + "\": " + string.Join(", ", picker.Items));
            picker.SelectedIndex = index;
        });

        /// <summary>Turns the visible switch beside the label with this text on or off.</summary>
        public static void Switch(string label, bool on) => Phone.Run(() =>
        {
            var beside = Visible().OfType<Label>().First(l => l.Text == label).Parent;
            Visible().OfType<Switch>().First(s => s.Parent == beside).IsToggled = on;
        });

        /// <summary>
        /// Drags the row showing one item of the first visible collection view onto the row
        /// showing another: each row is the list's item template over its item, as the list
        /// draws it; the first row's drag gesture starts, the second's drop gesture takes it.
        /// </summary>
        public static void Drag<TItem>(Func<TItem, bool> dragged, Func<TItem, bool> onto) => Phone.Run(async () =>
        {
            var list = Visible().OfType<CollectionView>().First(l => l.ItemsSource?.OfType<TItem>().Any() == true);
            View Row(Func<TItem, bool> fits)
            {
                var row = (View)list.ItemTemplate.CreateContent();
                row.BindingContext = list.ItemsSource.OfType<TItem>().First(fits);
                row.Parent = list;
                return row;
            }
            var from = Row(dragged);
            var to = Row(onto);
            var data = from.GestureRecognizers.OfType<DragGestureRecognizer>().Single().SendDragStarting(from).Data;
            var drop = to.GestureRecognizers.OfType<DropGestureRecognizer>().Single();
            drop.SendDragOver(new DragEventArgs(data));
            await drop.SendDrop(new DropEventArgs(data.View));
        });
    }
}
