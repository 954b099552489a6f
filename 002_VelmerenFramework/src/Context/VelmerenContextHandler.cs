/*
 * Configuration section exposing the services collection that VelmerenContext reads under the
 * "serviceSettings" name to map facade/name keys to service types.
 */
using System.Configuration;

namespace Velmeren.Framework.Context
{
	public class VelmerenContextHandler : ConfigurationSection
	{
		[ConfigurationProperty("services")]
		public ServiceElementCollection Services
		{
			get{ return (ServiceElementCollection)base["services"]; }
			set{ base["services"] = value; }
		}	
	}
}
