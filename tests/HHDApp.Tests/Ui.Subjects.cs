using System;
using System.Linq;
using Android.StandIn;
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using LorsaLio.Data;
using Xamarin.Forms;
using Xunit;

namespace HHDApp.Tests
{
    public static partial class Ui
    {
        /// <summary>A name no other test uses.</summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>A subject stored as the subject page stores one.</summary>
        public static Subject StoreSubject(string lastName, string firstName = "Ann", string moreInfo = "") => Phone.Run(() =>
        {
            var subject = new Subject { LastName = lastName, FirstName = firstName, MoreInfo = moreInfo, Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now) };
            subject.Id = SubjectRepository.Instance.Save(subject);
            return subject;
        });

        /// <summary>A muscle group option stored as the muscle group page stores one.</summary>
        public static HHDMuscleGroupOption StoreMuscleGroup(string name) => Phone.Run(() =>
        {
            var option = new HHDMuscleGroupOption { Name = name, Instructions = "", Modified = DataHelpers.ConvertToUnixTimestamp(DateTime.Now) };
            option.Id = HHDMuscleGroupOptionRepository.Instance.Save(option);
            return option;
        });

        /// <summary>
        /// A result stored as a finished trial stores it: snapshots of the muscle group and setting
        /// used, the result, then its time-force points 0.025 s apart.
        /// </summary>
        public static HHDResult StoreResult(Subject subject, HHDMuscleGroupOption muscleGroup, HHDSettingOption setting, DateTime when, params double[] forcesPounds) => Phone.Run(() =>
        {
            var result = new HHDResult
            {
                SubjectId = subject?.Id,
                HHDMuscleGroupOptionId = muscleGroup.Id,
                HHDMuscleGroupUsedId = HHDMuscleGroupUsedRepository.Instance.Save(HHDMuscleGroupUsed.CreateUsedForOption(muscleGroup)),
                HHDSettingOptionId = setting.Id,
                HHDSettingUsedId = HHDSettingUsedRepository.Instance.Save(HHDSettingUsed.CreateUsedForOption(setting)),
                PeakForcePounds = forcesPounds.Max(),
                PeakForceTime = Array.IndexOf(forcesPounds, forcesPounds.Max()) * 0.025,
                AverageForcePounds = forcesPounds.Average(),
                EndForcePounds = forcesPounds.Last(),
                DurationSeconds = forcesPounds.Length * 0.025,
                Modified = DataHelpers.ConvertToUnixTimestamp(when)
            };
            result.Id = HHDResultRepository.Instance.Save(result);
            HHDTimeForcePointRepository.Instance.SaveBunch(forcesPounds.Select((force, i) =>
                new HHDTimeForcePoint { HHDResultId = result.Id, ElapsedTimeSeconds = (i + 1) * 0.025, ForcePounds = force }).ToList());
            return result;
        });

        /// <summary>
        /// Another connection holds the database's write lock until disposed, as a busy or locked
        /// database does: the app's writes fail once its wait for the lock runs out; reads work.
        /// </summary>
        public static IDisposable DatabaseWritesLocked()
        {
            var other = new SQLite.SQLiteConnection(DataHelpers.Connection.DatabasePath);
            other.Execute("BEGIN IMMEDIATE");
            return new Restorer(() =>
            {
                other.Execute("ROLLBACK");
                other.Dispose();
            });
        }

        /// <summary>The page under the top one, in the app's page stack.</summary>
        public static Page PageUnderTop() => Phone.Run(() =>
        {
            var stack = Application.Current.MainPage.Navigation.NavigationStack;
            return stack[stack.Count - 2];
        });

        /// <summary>The stored setting option with this number (null: the default setting).</summary>
        public static HHDSettingOption Setting(int? settingNumber) =>
            Phone.Run(() => HHDSettingOptionRepository.Instance.GetAll().First(s => s.SettingNumber == settingNumber));

        /// <summary>Sets the date picker in the grid row of the label with this text.</summary>
        public static void PickDate(string label, DateTime date) => Phone.Run(() =>
        {
            InRowOf<DatePicker>(label).Date = date;
        });

        private static T InRowOf<T>(string label) where T : View
        {
            var row = Grid.GetRow(Visible().OfType<Label>().First(l => l.Text == label));
            return Visible().OfType<T>().First(d => Grid.GetRow(d) == row);
        }

        /// <summary>
        /// Taps the button with this text in the row of the item that fits, in the first visible
        /// collection holding TItem: the row is made from the list's item template, as the
        /// platform makes it when it shows the row.
        /// </summary>
        public static void TapInRow<TItem>(Func<TItem, bool> fits, string text) => Phone.Run(() =>
        {
            var list = Visible().OfType<ItemsView>().First(l => l.ItemsSource?.OfType<TItem>().Any(fits) == true);
            var row = (View)list.ItemTemplate.CreateContent();
            row.BindingContext = list.ItemsSource.OfType<TItem>().First(fits);
            row.Parent = list;
            var button = Visible(row).OfType<Button>().First(b => b.Text == text);
            ((IButtonController)button).SendClicked();
        });
    }
}
