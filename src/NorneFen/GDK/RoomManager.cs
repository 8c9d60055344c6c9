/*
 * Registers RoomBase templates under the type name "Room", the same string as RoomBase's branch
 * attribute, backed by a serializable RoomDataSheet.
 */
using System;

namespace NorneFen.GDK
{
    [Serializable]
    public class RoomDataSheet : TemplateDataSheet<RoomBase>
    {
    }

    public class RoomManager : TemplateAndInstanceManager<RoomBase>
    {
        /// <summary>
        /// The cast gives null when the shared instance is not a RoomManager.
        /// </summary>
        new public static RoomManager instance { get { return TemplateAndInstanceManager<RoomBase>.instance as RoomManager; } }

        [DataSheet]
        public RoomDataSheet _dataSheet = new RoomDataSheet();

        public override string templateType { get { return "Room"; } }
        public override TemplateDataSheet<RoomBase> dataSheet { get { return _dataSheet; } }
    }
}
