/*
 * Event arguments carrying a list of table mappings.
 */
using System;
using System.Collections.Generic;
namespace Pelbenor.Mapping
{
	public class MappingInfoRequested<T> : EventArgs
	{
		/// <summary>
		/// Stays null until assigned.
		/// </summary>
		public List<TableMapping<T>> TypeMapping { get; set; }

		public MappingInfoRequested()
		{
		}
	}
}
