/*
 * Creates random subjects for debugging and saves them in one batch, then generates a set of test
 * results for each one through ResultDebugItem.
 */
using HHDApp.Database.Models;
using HHDApp.Database.Repositories;
using Debug = System.Diagnostics.Debug;
using System.Collections.Generic;
using System.Linq;

namespace HHDApp.Database.DebugData
{
    public class SubjectDebugItem : DebugItemBase
    {
        /// <summary>
        /// Names come from RandomItemGenerator, MoreInfo is left empty and Modified takes
        /// RandomItemGenerator.CurTime.
        /// </summary>
        private SubjectDebugItem()
        {
            DataModel = new Subject
            {
                FirstName = RandomItemGenerator.FirstName,
                LastName = RandomItemGenerator.LastName,
                MoreInfo = string.Empty,
                Modified = RandomItemGenerator.CurTime
            };
        }

        public static void GenerateSubjects(
            int subjectCount,
            List<HHDMuscleGroupOption> muscleGroupOptions,
            List<HHDSettingOption> settingOptions)
        {
            List<SubjectDebugItem> debugItems = new List<SubjectDebugItem>();
            for (int i = 0; i < subjectCount; i++)
            {
                debugItems.Add(new SubjectDebugItem());
            }

            List<Subject> subjects = debugItems.Select(subject => subject.DataModel as Subject).ToList();
            SubjectRepository.Instance.SaveBunch(subjects);
            // Results are generated after SaveBunch because each result set is tied to its subject
            // through subject.Id, which is passed to ResultDebugItem.
            foreach (Subject subject in subjects)
            {
                ResultDebugItem.GenerateSubjectResults(subject.Id, muscleGroupOptions, settingOptions);
            }
        }
    }
}
