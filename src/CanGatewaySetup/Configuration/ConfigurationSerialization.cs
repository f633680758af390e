/*
 * Saves and loads the main view model and the inbound and outbound bus view models as a zip
 * archive holding one JSON file, driven by load and save messages registered when the instance is
 * built. Saving writes a single object with three keys into a randomly named file in a new
 * temporary folder, zips that folder and moves the archive over the target. Loading extracts the
 * archive, parses its first file, rebuilds the signal tree level by level as typed models, copies
 * each signal's start bit, length and identifier into its nested data objects, and hands all three
 * models to IocProvider.SetModels. Any missing section ends loading before SetModels is called.
 */
using System.IO;
using System.IO.Compression;
using CanGatewaySetup.Controls.Explorer;
using CanGatewaySetup.Messages;
using CanGatewaySetup.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace CanGatewaySetup.Classes;

/// <summary>
/// Saves and loads the application configuration
/// </summary>
public class ConfigurationSerialization
{
    /// <summary>
    /// Instantiates a <see cref="ConfigurationSerialization"/>
    /// </summary>
    public ConfigurationSerialization()
    {
        // The messenger delivers both messages to this instance only after this registration, so
        // it must exist before any load or save is sent.
        Messenger.Default.Register<LoadAppConfigMessage>(this, Handle);
        Messenger.Default.Register<SaveAppConfigMessage>(this, Handle);
    }

    private void Handle(LoadAppConfigMessage message)
    {
        DeserializeConfig(message.Filename);
    }

    private void Handle(SaveAppConfigMessage message)
    {
        SerializeConfig(message.Filename);
    }

    private void SerializeConfig(string filename)
    {
        string rawDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        DirectoryInfo info = Directory.CreateDirectory(rawDirectory);
        using StreamWriter sw = File.CreateText(Path.Combine(info.FullName, Path.GetRandomFileName()));
        sw.AutoFlush = true;
        JsonTextWriter writer = new JsonTextWriter(sw);
        writer.AutoCompleteOnClose = true;
        writer.CloseOutput = true;
        // WriteRaw emits text unchanged, so these pieces build {"MainViewModel":
        // {...},"InboundBusViewModel": {...},"OutboundBusViewModel": {...}} by hand, each value
        // being SerializeObject's output with default settings.
        writer.WriteRaw("{\"MainViewModel\": ");
        writer.WriteRaw(JsonConvert.SerializeObject(IocProvider.Instance.MainViewModel));
        writer.WriteRaw(",");
        
        writer.WriteRaw("\"InboundBusViewModel\": ");
        writer.WriteRaw(JsonConvert.SerializeObject(IocProvider.Instance.InboundBusViewModel));
        writer.WriteRaw(",");
        
        writer.WriteRaw("\"OutboundBusViewModel\": ");
        writer.WriteRaw(JsonConvert.SerializeObject(IocProvider.Instance.OutboundBusViewModel));
        writer.WriteRaw("}");
        
        writer.Close();

        // The archive is built under a fresh random name first; File.Move with overwrite true then
        // replaces the target only once the zip exists.
        string tempFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        ZipFile.CreateFromDirectory(info.FullName, tempFile);
        File.Move(tempFile, filename, true);
        Directory.Delete(rawDirectory, true);
    }

    private void DeserializeConfig(string filename)
    {
        string rawDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        DirectoryInfo info = Directory.CreateDirectory(rawDirectory);
        // An archive with no files leaves nothing to read, so loading stops with the current
        // models untouched.
        ZipFile.ExtractToDirectory(filename, rawDirectory);
        if (!info.GetFiles().Any())
        {
            Directory.Delete(rawDirectory, true);
            return;
        }
        // Only the first extracted file is parsed; SerializeConfig writes exactly one.
        var jRoot = JObject.Parse(File.ReadAllText(info.GetFiles().First().FullName));
        Directory.Delete(rawDirectory, true);
        JToken element = jRoot["MainViewModel"];

        // A missing MainViewModel key gives a null token, so nothing is loaded.
        MainWindowViewModel mainWindowViewModel = element?.ToObject<MainWindowViewModel>();
        if (mainWindowViewModel is null)
        {
            return;
        }

        // Only its collections are wanted: the live view model answers the messages
        Messenger.Default.Unregister(mainWindowViewModel);

        mainWindowViewModel.JsonUnselectCollections();

        // Makes each source signal's DataSignal and DataFrame match the StartBit, Length and
        // Identifier stored on the signal; a saved StartBit 12 and Length 4 end up in DataSignal
        // as 12 and 4.
        foreach (var sourceSignal in mainWindowViewModel.BackingCollection.Select(s => s.SourceSignal))
        {
            sourceSignal.DataSignal.StartBit = sourceSignal.StartBit;
            sourceSignal.DataSignal.Length = sourceSignal.Length;
            sourceSignal.DataFrame.Identifier = sourceSignal.Identifier;
        }
        //Fix Json object serialization
        JToken signalsCollection = element["SignalsCollection"];
        // The tree is read again from raw tokens: root, then file, message and signal nodes, each
        // converted to its own type with Children replaced by the rebuilt level below.
        JToken children = signalsCollection?["Children"];
        if (children is null)
        {
            return;
        }
        var fileModels = new System.Collections.Generic.List<FileModel>();
        foreach (JToken fileModelToken in children)
        {
            JToken messageTokens = fileModelToken["Children"];
            // A file or message node without Children is dropped from the rebuilt tree.
            if (messageTokens is not null)
            {
                var messageModels = new System.Collections.Generic.List<MessageModel>();
                foreach (JToken messageToken in messageTokens)
                {
                    JToken signalTokens = messageToken["Children"];
                    if (signalTokens is null)
                    {
                        continue;
                    }
                    var signalModels = (from signal in signalTokens select signal.ToObject<SignalModel>()).ToList();
                    foreach (SignalModel signalModel in signalModels)
                    {
                        if (!(signalModel is null))
                        {
                            signalModel.Signal.DataSignal.StartBit = signalModel.Signal.StartBit;
                            signalModel.Signal.DataSignal.Length = signalModel.Signal.Length;
                            signalModel.Signal.DataFrame.Identifier = signalModel.Signal.Identifier;
                        }
                    }

                    var messageModel = messageToken.ToObject<MessageModel>();
                    if (messageModel is not null)
                    {
                        // Overwrites whatever Children ToObject produced with the typed signal
                        // models, which already had their data objects synced.
                        messageModel.Children = new System.Collections.ObjectModel.ObservableCollection<TreeNodeModel>(signalModels);
                        messageModels.Add(messageModel);
                    }
                }

                var fileModel = fileModelToken.ToObject<FileModel>();
                if (fileModel is not null)
                {
                    fileModel.Children = new System.Collections.ObjectModel.ObservableCollection<TreeNodeModel>(messageModels);
                    fileModels.Add(fileModel);
                }
            }
        }

        // The root is converted as a plain TreeNodeModel and given the rebuilt file nodes.
        var computer = signalsCollection.ToObject<TreeNodeModel>();
        if (computer is null)
        {
            return;
        }
        computer.Children = new System.Collections.ObjectModel.ObservableCollection<TreeNodeModel>(fileModels);
        mainWindowViewModel.SignalsCollection = computer;
        
        // A missing bus section returns before SetModels, so even the rebuilt main model is
        // discarded.
        element = jRoot["InboundBusViewModel"];
        if (element is null)
        {
            return;
        }
        // The token is turned back into text and deserialized; Setup is set only on a non-null
        // result, while a null is still passed to SetModels.
        BusConfigCanFdViewModel inboundBusCanFd = Newtonsoft.Json.JsonConvert.DeserializeObject<BusConfigCanFdViewModel>(element.ToString());
        if (inboundBusCanFd is not null)
        {
            inboundBusCanFd.Setup = true;
        }

        element = jRoot["OutboundBusViewModel"];
        if (element is null)
        {
            return;
        }
        BusConfigCanFdViewModel outboundBusCanFd = Newtonsoft.Json.JsonConvert.DeserializeObject<BusConfigCanFdViewModel>(element.ToString());
        if (outboundBusCanFd is not null)
        {
            outboundBusCanFd.Setup = true;
        }

        // The only point where loaded models replace the live ones.
        IocProvider.Instance.SetModels(mainWindowViewModel, inboundBusCanFd, outboundBusCanFd);
    }
}
