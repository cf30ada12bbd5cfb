/*
 * Gives read access to test results and filters them by subject, date range, muscle group and
 * setting. The constructor captures sqlite-net table queries under the shared database lock. These
 * queries are deferred, so no rows are read until a filter method calls ToList. Both public
 * filters narrow Results by subject and pass the query to FilterTests, which adds the date window,
 * the ordering and the optional picker filters.
 */
using HHDApp.Database.Models;
using HHDApp.SelectionHelpers;
using LorsaLio.Data;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;

namespace HHDApp.Database
{
    public class DataTables
    {
        /// <summary>
        /// DataPoints is set only when includeDataPoints is true and stays null otherwise, so
        /// callers that need time-force points must request them here.
        /// </summary>
        public DataTables(bool includeDataPoints = false)
        {
            var dbConnection = DataHelpers.Connection;

            lock (DataHelpers.DatabaseLock)
            {
                dbConnection.RunInTransaction(() =>
                {
                    Subjects = dbConnection.Table<Subject>();
                    Results = dbConnection.Table<HHDResult>();
                    MuscleGroupsUsed = dbConnection.Table<HHDMuscleGroupUsed>();
                    SettingsUsed = dbConnection.Table<HHDSettingUsed>();

                    if (includeDataPoints)
                    {
                        DataPoints = dbConnection.Table<HHDTimeForcePoint>();
                    }
                });
            }
        }

        public TableQuery<Subject> Subjects { get; private set; }
        public TableQuery<HHDResult> Results { get; private set; }
        public TableQuery<HHDMuscleGroupUsed> MuscleGroupsUsed { get; private set; }
        public TableQuery<HHDSettingUsed> SettingsUsed { get; private set; }
        public TableQuery<HHDTimeForcePoint> DataPoints { get; private set; }


        //Public access methods
        public List<HHDResult> GetFilteredQuickTests(
            DateTime searchStart,
            DateTime searchEnd,
            MuscleGroupPickerItem muscleGroup,
            TestSettingPickerItem setting)
        {
            //Start with the query that gets quick tests
            var allResults =
                Results.Where(r => r.SubjectId == null);

            //Then add the filtered settings
            return FilterTests(allResults,
                searchStart,
                searchEnd,
                muscleGroup,
                setting);
        }

        /// <summary>
        /// Searches only results whose SubjectId equals the given id. Results with no subject,
        /// which GetFilteredQuickTests treats as quick tests, are never included here.
        /// </summary>
        public List<HHDResult> GetFilteredTestsForSubject(
            int subjectId,
            DateTime searchStart,
            DateTime searchEnd,
            MuscleGroupPickerItem muscleGroup,
            TestSettingPickerItem setting)
        {
            //Start with the query that gets the tests for the subject
            var allResults =
                Results.Where(r => r.SubjectId == subjectId);

            //Then add the filtered settings
            return FilterTests(allResults,
                searchStart,
                searchEnd,
                muscleGroup,
                setting);
        }

        //Private support methods
        private List<HHDResult> FilterTests(TableQuery<HHDResult> allResults,
            DateTime searchStart,
            DateTime searchEnd,
            MuscleGroupPickerItem muscleGroup,
            TestSettingPickerItem setting)
        {
            //Convert the dates to Unix Timestamps
            DateTime examinedStart = new DateTime(searchStart.Year, searchStart.Month, searchStart.Day);

            // The start is cut to midnight and the end is moved to 23:59:59 of its own day, so
            // both days are included in full. For example, a range from one day to that same day
            // covers the whole day, whatever times the pickers held.
            DateTime examinedEnd = new DateTime(
                searchEnd.Year,
                searchEnd.Month,
                searchEnd.Day);
            examinedEnd = examinedEnd.AddHours(23);
            examinedEnd = examinedEnd.AddMinutes(59);
            examinedEnd = examinedEnd.AddSeconds(59);

            // Both bounds become Unix timestamps because Modified is stored as an integer. The
            // comparison below is inclusive at both ends, and results come back newest first.
            int startDateUnix = DataHelpers.ConvertToUnixTimestamp(examinedStart);
            int endDateUnix = DataHelpers.ConvertToUnixTimestamp(examinedEnd);

            //Get all the tests from the existing range
            var testResults =
                allResults.Where(
                    o =>
                        o.Modified >= startDateUnix &&
                        o.Modified <= endDateUnix).OrderByDescending(o => o.Modified);

            //Apply the filters where needed
            if (!muscleGroup.IsListPlaceholder)
            {
                // A placeholder picker item means no choice was made, so this filter is skipped.
                // Otherwise the result's option Id must match the selected item's option Id.
                testResults = testResults.Where(o => o.HHDMuscleGroupOptionId == muscleGroup.MuscleGroup.Id);
            }

            if (!setting.IsListPlaceholder)
            {
                testResults = testResults.Where(o => o.HHDSettingOptionId == setting.Setting.Id);
            }
            //Return the filtered results
            return testResults.ToList();
        }
    }
}
