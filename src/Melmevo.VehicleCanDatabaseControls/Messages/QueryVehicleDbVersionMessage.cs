/*
 * A messenger message carrying a database version, file format and folder. The three values start
 * at their defaults, and anyone holding the message can set them.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Melmevo.VehicleCanDatabaseControls.Messages
{
    public class QueryVehicleDbVersionMessage : MessageBase
    {
        public ushort Version { get; set; }
        public int FileFormat { get; set; }
        public string Folder { get; set; }

        /// <summary>
        /// The constructor is private, so instances are made only through Create.
        /// </summary>
        private QueryVehicleDbVersionMessage(object sender) : base(sender)
        {
        }

        public static QueryVehicleDbVersionMessage Create(object sender)
        {
            return new QueryVehicleDbVersionMessage(sender);
        }
    }
}
