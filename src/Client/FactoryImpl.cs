/*
 * Creates form builders: each field method returns a new field tagged with its own type string,
 * and form returns an empty form.
 */
using System;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;

	public class FactoryImpl:Factory{

		#region Factory implementation
		public Field label ()
		{
			return new FieldImpl ("label");
		}

		public Field input ()
		{
			return new FieldImpl ("input");
		}

		public Field select ()
		{
			return new FieldImpl ("select");
		}

		public Field hidden ()
		{
			return new FieldImpl ("hidden");
		}

		public Form formFromTemplate(String id)
		{
			return null;
		}

		public Form form ()
		{
			return new FormImpl ();
		}

		#endregion
	}
}
