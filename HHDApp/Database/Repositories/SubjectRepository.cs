using HHDApp.Database.Models;
using HHDApp.DranoNex;
using LorsaLio.Controls;
using LorsaLio.Data;
using SQLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using HHDApp.Controls.AutoCompleteHelpers;
using System.Threading.Tasks;


namespace HHDApp.Database.Repositories
{
    /// <summary>
    /// Class to provide interface for the Subject table
    /// </summary>
    public class SubjectRepository : DataRepositoryBase<Subject>
    {
        private static SubjectRepository instance;

        public static SubjectRepository Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SubjectRepository();
                }
                return instance;
            }
        }

        /// <summary>
        /// Resets the instance.
        /// </summary>
        public static void ResetInstance()
        {
            instance = null;
        }

        /// <summary>
        /// Create an observable collection of subjects for data binding
        /// </summary>
        /// <returns>ObservableCollection of subjects</returns>
        public ObservableCollection<Subject> GetObservableCollection()
        {
            // Sorted by last name, then first name, then more info, the same order
            // GetSortedSubjectAutoCompleteItems uses.
            return new ObservableCollection<Subject>(Instance.GetAll().OrderBy(item => item.LastName).ThenBy(item => item.FirstName).ThenBy(item => item.MoreInfo));
        }

        /// <summary>
        /// Gets the sorted list of Subject auto complete items
        /// </summary>
        /// <returns>returns list of auto complete items</returns>
        public async Task<IEnumerable<IAutoCompleteSearchObject>> GetSortedSubjectAutoCompleteItems()
        {
            // Nothing is awaited here, so the method runs synchronously and returns an already
            // completed task.
            var autoCompleteItems = new List<IAutoCompleteSearchObject>();
            foreach (var subject in Instance.GetAll().OrderBy(item => item.LastName).ThenBy(item => item.FirstName).ThenBy(item => item.MoreInfo))
            {
                autoCompleteItems.Add(new SubjectAutoCompleteItem(subject));
            }

            return autoCompleteItems;
        }

        /// <summary>
        /// Delete subjects and results in a transaction.
        /// </summary>
        /// <param name="dbConnection">Connection to use.</param>
        /// <param name="subjects">Subjects to remove.</param>
        public void RemoveCascade(SQLiteConnection dbConnection, IEnumerable<Subject> subjects)
        {
            // Takes no lock and opens no transaction itself; RemoveById calls it inside both.
            try
            {
                foreach (var subject in subjects)
                {
                    // Each subject's results are removed before the subject itself.
                    var previousResults = dbConnection.Table<HHDResult>().Where(hr => hr.SubjectId == subject.Id);

                    if (previousResults.Any())
                    {
                        HHDResultRepository.Instance.RemoveCascade(dbConnection, previousResults);
                    }

                    dbConnection.Delete(subject);
                }
            }
            catch (Exception ex)
            {
                // Catching this exception appropriately depends on the framework... ignore for iOS.
                if (ApplicationHelpersLocal.HandleException(ex, true) == false)
                {
                    // Rethrown only when the handler returns false; otherwise removal stops at the
                    // failing subject and the caller sees no error.
                    throw;
                }
            }
        }

        /// <summary>
        /// Delete a subject by id and all of its children.
        /// If the subject is not in the database, no exception is thrown
        /// </summary>
        /// <param name="id">Subject id.</param>
        public void RemoveById(int id)
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    DbConnection.RunInTransaction(() =>
                    {
                        // Matches zero or one subject; an unknown id gives an empty sequence, so
                        // nothing is deleted.
                        var subjects = DbConnection.Table<Subject>().Where(subject => subject.Id == id);
                        RemoveCascade(DbConnection, subjects);
                    });
                }
            }
            catch (Exception ex)
            {
                // Catching this exception appropriately depends on the framework... ignore for iOS.
                if (ApplicationHelpersLocal.HandleException(ex, true) == false)
                {
                    throw;
                }
            }
        }
    }
}
