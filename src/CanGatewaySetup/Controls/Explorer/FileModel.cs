/*
 * File node of the explorer tree. UnloadFileCommand is created on first access and broadcasts an
 * UnloadFileMessage carrying this node. IsVehicle is a plain settable flag.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using CanGatewaySetup.Messages;

namespace CanGatewaySetup.Controls.Explorer
{
    [JsonObject]
    public sealed class FileModel : TreeNodeModel
    {
        public bool IsVehicle { get; set; }

        private RelayCommand unloadFileCommand;
        public RelayCommand UnloadFileCommand => unloadFileCommand ?? (unloadFileCommand = new RelayCommand(UnloadFileExecute));

        private void UnloadFileExecute()
        {
            Messenger.Default.Send(UnloadFileMessage.Create(this));
        }
    }
}
