using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// アップデートオブザーヴァから届いた変更通知。ObjectsType は Objects に入っているオブジェクトの型
    /// (WIVSMNote, WIVSMMidiPart, ...)。
    /// </summary>
    public partial class UpdateObserverNotifyEventArgs : EventArgs
    {
        public UpdateObserverNotifyEventArgs(VSMNotifyType notifyType, Type objectsType, List<object> objects)
        {
            this.NotifyType = notifyType;
            this.ObjectsType = objectsType;
            this.Objects = objects ?? new List<object>();
        }

        public VSMNotifyType NotifyType { get; }

        public Type ObjectsType { get; }

        public List<object> Objects { get; }
    }
}
