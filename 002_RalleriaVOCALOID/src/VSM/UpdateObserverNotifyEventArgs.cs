using System;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.VSM
{
    /// <summary>
    /// アップデートオブザーヴァから届いた変更通知。ObjectsType は Objects に入っているオブジェクトの型
    /// (WIVSMNote, WIVSMMidiPart, ...)。
    /// </summary>
    public class UpdateObserverNotifyEventArgs : EventArgs
    {
        public UpdateObserverNotifyEventArgs(VSMNotifyType notifyType, Type objectsType, List<object> objects)
        {
            this.NotifyType = notifyType;
            this.ObjectsType = objectsType;
            // A null list is replaced by an empty one, so Objects is never null and handlers can
            // enumerate it without a null check.
            this.Objects = objects ?? new List<object>();
        }

        public VSMNotifyType NotifyType { get; }

        public Type ObjectsType { get; }

        public List<object> Objects { get; }

        /// <summary>
        /// 通知されたのが MIDI エフェクト(歌唱スキル、声質、ロボットボイス、ブレス、テイク)か。
        /// </summary>
        public bool IsMidiEffectType => ObjectsType != null && typeof(WIVSMMidiEffect).IsAssignableFrom(ObjectsType);
    }
}
