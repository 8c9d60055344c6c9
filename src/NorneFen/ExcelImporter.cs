/*
 * Edit-mode component that pairs an Excel file with a list of sheet names and target components,
 * with an inspector button bound to ImportExcel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



namespace NorneFen
{
	[ExecuteInEditMode]
	public class ExcelImporter : MonoBehaviour
	{
		[Serializable]
		public class DataSheet
		{
			public string sheetName;
			[ComponentSelector(typeof(Component))]
			public Component dataContainer;
		}

		public UnityEngine.Object excelFile;

		/// <summary>
		/// This bool holds no data; it only carries the button attribute.
		/// </summary>
		[EditorButton("ImportExcel", "", "", false, 0f, true, true)]
		public bool importExcel;

		public List<DataSheet> dataSheets = new List<DataSheet>();

		public void ImportExcel()
		{
		}

		public static void ReadExcelODBC(string filetoread, string sheetName, object dataContainer)
		{
		}
	}
}
