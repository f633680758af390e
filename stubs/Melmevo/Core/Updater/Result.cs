// Stand-in for Melmevo.Core.Updater's Result: the updates found (names) for the application and plug-ins, settings
// and help pages.
using System.Collections.Generic;
using System.Linq;

namespace Melmevo.Core.Updater
{
    public class Result
    {
        public Result(IReadOnlyList<string> appAndPlugins, IReadOnlyList<string> settings, IReadOnlyList<string> helpPages, string error = null)
        {
            AppAndPlugins = appAndPlugins ?? new List<string>();
            Settings = settings ?? new List<string>();
            HelpPages = helpPages ?? new List<string>();
            Error = error;
        }

        public IReadOnlyList<string> AppAndPlugins { get; }
        public IReadOnlyList<string> Settings { get; }
        public IReadOnlyList<string> HelpPages { get; }
        public string Error { get; }
        public bool HasError => Error != null;
        public bool NothingToDo => !AppAndPlugins.Any() && !Settings.Any() && !HelpPages.Any();

        internal static Result NoServer(string subject)
        {
            return new Result(null, null, null, $"{subject}: not checked, this build has no update server.");
        }
    }
}
