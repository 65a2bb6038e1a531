using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ReceiptDB.Model
{
    /// <summary>
    /// Base class for notifying and updating INotifyPropertyChanged
    /// 変更通知を行い、INotifyPropertyChangedを更新するための基底クラス
    /// </summary>
    public class NotificationModelBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Event when the notification changes
        /// 変更通知のイベント
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify the change
        /// 変更通知を行う
        /// </summary>
        /// <param name="caller"></param>
        protected virtual void RaisePropertyChanged([CallerMemberName] string caller = null)
        {
            // caller is filled with the calling member's name, so a property setter raises the
            // event under its own name.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }

        /// <summary>
        /// Property Setter that raises PropertyChanged
        /// PropertyChangedを発火するPropertySetter
        /// </summary>
        /// <typeparam name="T">Property type</typeparam>
        /// <param name="storage">Private variables</param>
        /// <param name="value">Properties</param>
        /// <param name="caller"></param>
        /// <returns></returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string caller = null)
        {
            // The static Object.Equals also copes with a null current value; an equal value leaves
            // storage alone, raises nothing and returns false.
            if (Object.Equals(storage, value))
                return false;

            storage = value;
            // The event fires only after storage changes, so handlers reading the property see the
            // new value.
            this.RaisePropertyChanged(caller);
            return true;
        }
    }
}
