/*
 * Wraps a Subject for an autocomplete list, so that it is shown, searched and matched by its
 * NameForListView.
 */
using HHDApp.Database.Models;
using LorsaLio.Controls;

namespace HHDApp.Controls.AutoCompleteHelpers
{
    public class SubjectAutoCompleteItem : IAutoCompleteSearchObject
    {
        public SubjectAutoCompleteItem(Subject subject)
        {
            MySubject = subject;
        }

        public Subject MySubject { get; }

        public string Name => MySubject.NameForListView;

        public override string ToString()
        {
            return MySubject.NameForListView;
        }

        public string StringToSearchBy()
        {
            return MySubject.NameForListView;
        }

        /// <summary>
        /// Two items are equal when their subjects share an Id, whatever their names. GetHashCode
        /// returns that same Id, so equal items hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SubjectAutoCompleteItem subjectACI)
                return MySubject.Id == subjectACI.MySubject.Id;
            return false;
        }

        public override int GetHashCode()
        {
            return MySubject.Id;
        }
    }
}
