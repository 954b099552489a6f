using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Npgsql;
using Velmeren.Framework.Service;

namespace Velmeren.Example
{
    /// <summary>
    /// Does the host's part: registers the provider, configures log4net, and invokes the
    /// configured service with the command-line arguments as the note to add.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
            ((Hierarchy)LogManager.GetRepository(Assembly.GetEntryAssembly())).Root.Level = Level.Info;

            VelmerenServiceContainer input = new VelmerenServiceContainer();
            input["text"] = string.Join(" ", args);
            VelmerenServiceContainer output = VelmerenServiceController.Invoke("Example", "AddNote", input);

            Console.WriteLine("notes:");
            foreach (Dictionary<string, object> note in output.GetList("notes"))
            {
                Console.WriteLine("  {0}: {1}", note["id"], note["text"]);
            }
        }
    }
}
