/*
 * Gives tabular exports a DataTables instance, created with false, from which stored results are
 * read.
 */
using HHDApp.Database;

namespace HHDApp.Export
{
	public abstract class ExportTabularTabletBase : ExportBase
	{
		protected readonly DataTables data;

		protected ExportTabularTabletBase()
		{
			data = new DataTables(false);
		}
	}
}
