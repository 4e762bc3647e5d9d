/*
 * Collects fields in order and renders them three ways: a form definition for display, a detail
 * layout of display and key pairs, and an empty response template keyed by field name.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace QuaneLin.Client
{
	using QuaneLin.Client.Interfaces;
	public class FormImpl:Form
	{
		private List<FieldImpl> fields = new List<FieldImpl> ();

		public FormImpl(){
		}

		/// <summary>
		/// A non-label field that has a label gets its own label field just before it. Example: an
		/// input named qty labelled Quantity yields a label named qtylbl with value Quantity, then
		/// the input itself.
		/// </summary>
		public JObject getFormDefn(){
			//root json object
			JObject form = new JObject ();

			//fields array
			JArray fieldsArr = new JArray ();
			form.Add ("fields", fieldsArr);

			foreach (FieldImpl field in fields) {
				JObject fieldDefn = field.getFormDefn ();

				if (!fieldDefn ["type"].ToString ().Equals ("label") && 
					fieldDefn ["label"] != null) {
					//convert into a label type
					Field fld = new FactoryImpl ().label ().name(fieldDefn["name"].ToString() +"lbl")
						.value (fieldDefn ["label"].ToString ());
					fieldsArr.Add (fld.getFormDefn ());
				}

				fieldsArr.Add (fieldDefn);
			}

			return form;
		}

		public Form addField (Field field)
		{
			// Only FieldImpl instances are accepted; any other Field makes the cast throw.
			fields.Add ((FieldImpl)field);
			return this;
		}

		/// <summary>
		/// Every field needs both a label and a name here; a missing one throws from ToString on
		/// null.
		/// </summary>
		public JObject getDetailDefn ()
		{
			JObject form = new JObject ();
			JArray detailArr = new JArray ();
			form.Add ("fields", detailArr);

			foreach (FieldImpl field in fields) {
				JObject fieldDefn = field.getFormDefn ();
				JObject detailDefn = new JObject ();
				detailDefn.Add ("display", fieldDefn ["label"].ToString());
				detailDefn.Add ("key", fieldDefn ["name"].ToString());

				detailArr.Add (detailDefn);
			}

			return form;
		}

		/// <summary>
		/// With no fields the result is empty. Otherwise label fields are left out and each other
		/// field's name maps to an empty string; a repeated name makes JObject.Add throw.
		/// </summary>
		public JObject getRespDefn ()
		{
			JObject jobj = new JObject ();
			if(fields.Count > 0){
				jobj.Add ("action", "Reply");
				jobj.Add ("maction", "");
				jobj.Add ("formid", "");
				foreach (FieldImpl field in fields) {
					JObject defn = field.getFormDefn ();
					if (!defn ["type"].ToString ().Equals ("label")) {
						jobj.Add (defn ["name"].ToString (), "");
					}
				}
			}

			return jobj;
		}
	}
}
