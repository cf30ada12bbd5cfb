using System.ComponentModel;

namespace ElneLin.Common
{
    /// <summary>
    /// One value with current, saved and factory-default states that can be committed, reverted to
    /// its last commit, or reverted to its factory default.
    /// </summary>
    public interface IResettableProperty : INotifyPropertyChanged
    {
        string PropertyName { get; }
        bool UnsavedChanges { get; }
        void Commit();
        void Revert();
        void RevertToFactory();
    }

    /// <summary>
    /// A type with the same commit and revert operations as IResettableProperty, plus a handler for
    /// those properties' PropertyChanged events.
    /// </summary>
    public interface IContainResettableProperty
    {
        bool UnsavedChanges { get; }
        void Commit();
        void Revert();
        void RevertToFactory();

        /// <summary>
        /// Call a handler method for and IResettableProperty's PropertyChanged
        /// event when sent from any Resettable Property in func IResettableProperties().
        /// </summary>
        /// <param name="sender">The IResettableProperty that triggered the call.</param>
        /// <param name="eventArgs">Arguments include propertyName.</param>
        void OnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs);
    }
}
