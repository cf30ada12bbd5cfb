/*
 * Generic SQLite repository for one model type: it creates the table, reads rows, saves and
 * deletes them. Every database call runs under the shared DataHelpers.DatabaseLock. Each public
 * call passes its exceptions to ApplicationHelpers.HandleException and rethrows only when that
 * returns false; otherwise it returns null, default or -1. It also has helpers that append and
 * check a trailing check digit on numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;

namespace LorsaLio.Data
{
    public abstract class DataRepositoryBase<T> where T : class, IDataModel, new()
    {
        /// <summary>
        /// DataHelpers.Connection throws unless DataHelpers.ConnectionAsync has been awaited first,
        /// so no repository can be built before that.
        /// </summary>
        protected DataRepositoryBase()
        {
            DbConnection = DataHelpers.Connection;
        }

        protected SQLiteConnection DbConnection { get; }

        public virtual void CreateTable()
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    // The check compares against the class name, so CreateTable is skipped once a
                    // table with that name exists.
                    if (DataHelpers.TableExists(DbConnection, typeof(T).Name))
                        return;

                    DbConnection.CreateTable<T>();
                }
            }
            catch (Exception ex)
            {
                var handled = ApplicationHelpers.HandleException(ex);

                if (!handled)
                    throw;
            }
        }

        public IEnumerable<T> GetAll()
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    // The query runs here, under the lock, and not when the caller enumerates.
                    return DbConnection.Table<T>().ToList();
                }
            }
            catch (Exception ex)
            {
                var handled = ApplicationHelpers.HandleException(ex);

                if (!handled)
                    throw;
            }

            return null;
        }

        public T GetById(Int32 id)
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    return DbConnection.Get<T>(id);
                }
            }
            catch (Exception ex)
            {
                var handled = ApplicationHelpers.HandleException(ex);

                if (!handled)
                    throw;
            }

            return default(T);
        }

        public void SaveBunch(IEnumerable<T> items)
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    // RunInTransaction rolls back every insert and update in the batch if any one
                    // of them throws.
                    DbConnection.RunInTransaction(() =>
                    {
                        foreach (var item in items)
                        {
                            // Items with an Id of zero or less are treated as new and inserted;
                            // all others are updated by primary key.
                            if (item.Id <= 0)
                                DbConnection.Insert(item);
                            else
                                DbConnection.Update(item);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                var handled = ApplicationHelpers.HandleException(ex);

                if (!handled)
                    throw;
            }
        }

        public Int32 Save(T item)
        {
            try
            {
                // The null check sits inside the try, so even this error goes to the handler and
                // may end in a return of -1.
                if (item == null)
                    throw new ArgumentNullException(nameof(item));

                lock (DataHelpers.DatabaseLock)
                {
                    if (item.Id <= 0)
                    {
                        DbConnection.Insert(item);
                        // Returns item.Id as it stands after Insert.
                        return item.Id;
                    }
                    DbConnection.Update(item);
                    return item.Id;
                }
            }
            catch (Exception ex)
            {
                var handled = ApplicationHelpers.HandleException(ex);

                if (!handled)
                    throw;
            }

            return -1;
        }

        public void RemoveById(Int32 id)
        {
            try
            {
                lock (DataHelpers.DatabaseLock)
                {
                    DbConnection.Delete<T>(id);
                }
            }
            catch (Exception ex)
            {
                var handled = ApplicationHelpers.HandleException(ex);

                if (!handled)
                    throw;
            }
        }

        protected Int64 AddCheckSum(Int64 inputValue)
        {
            var checkSum = CalculateCheckSum(inputValue);

            // Appends the check digit as a last decimal digit, e.g. 12 becomes 125.
            return inputValue * 10 + checkSum;
        }

        protected Int64? RemoveCheckSum(Int64 inputValue)
        {
            // Splits off the last digit and recomputes it for the rest: 125 gives 12, while 126
            // gives null.
            var checkSum = inputValue % 10;
            var newValue = inputValue / 10;

            if (CalculateCheckSum(newValue) == checkSum)
                return newValue;

            return null;
        }

        protected Int32 CalculateCheckSum(Int64 inputValue)
        {
            // Digits are read from the right, so the rightmost digit is at index 0 and is the
            // first to be doubled.
            var digits = inputValue.ToString().ToCharArray().Reverse().ToList();
            var sum = 0;
            for (Int32 i = 0; i < digits.Count; ++i)
            {
                var digit = digits[i] - '0';

                if (i % 2 == 0)
                {
                    var temp = digit * 2;
                    // Adding the two digits of a doubled value is the same as taking away 9, e.g.
                    // 8 doubled is 16, which counts as 7.
                    if (temp > 9)
                        temp -= 9;

                    sum += temp;
                }
                else
                    sum += digit;
            }

            // Multiplying by 9 and keeping the last digit gives the digit that brings the total to
            // a multiple of ten: for 12 the digits give 4 + 1 = 5, and 45 % 10 = 5.
            return (sum * 9) % 10;
        }
    }
}
