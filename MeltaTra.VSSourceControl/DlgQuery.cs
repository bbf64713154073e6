using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MeltaTra.VSSourceControl
{
	/// <summary>
	/// A modal question about a list of files; each button closes it with its answer. Answer stays
	/// 0 when the dialog is closed otherwise.
	/// </summary>
	public class DlgQueryBase : Form
	{
		public int Answer;

		private FlowLayoutPanel m_oButtons = new FlowLayoutPanel();

		protected DlgQueryBase(string strText, IEnumerable<string> lstFiles)
		{
			Text = Properties.Resources.ProviderName;
			Width = 520;
			Height = 300;
			StartPosition = FormStartPosition.CenterParent;

			ListBox oFiles = new ListBox();
			oFiles.Dock = DockStyle.Fill;
			foreach (string strFile in lstFiles)
				oFiles.Items.Add(strFile);

			Label oText = new Label();
			oText.Text = strText;
			oText.Dock = DockStyle.Top;
			oText.Height = 40;

			m_oButtons.Dock = DockStyle.Bottom;
			m_oButtons.FlowDirection = FlowDirection.RightToLeft;
			m_oButtons.Height = 36;

			Controls.Add(oFiles);
			Controls.Add(oText);
			Controls.Add(m_oButtons);
		}

		protected Button AddButton(string strText, int nAnswer)
		{
			Button oButton = new Button();
			oButton.Text = strText;
			oButton.AutoSize = true;
			oButton.Click += delegate { Answer = nAnswer; Close(); };
			// Buttons flow right to left: the first one added is the rightmost
			m_oButtons.Controls.Add(oButton);
			return oButton;
		}
	}

	/// <summary>Editing read-only files: 1 adds the uncontrolled ones, 2 makes them writable</summary>
	public class DlgQueryEditReadOnlyFile : DlgQueryBase
	{
		public DlgQueryEditReadOnlyFile(List<string> lstUncontrolled, List<string> lstReadOnly, bool bAllControlled)
			: base(Properties.Resources.QEQS_EditUncontrolledReadOnly, Concat(lstUncontrolled, lstReadOnly))
		{
			AddButton("Cancel", 0);
			AddButton("Edit", 2);
			AddButton("Add to MeltaTra", 1).Enabled = !bAllControlled;
		}

		private static List<string> Concat(List<string> lstFirst, List<string> lstSecond)
		{
			List<string> lstAll = new List<string>(lstFirst);
			lstAll.AddRange(lstSecond);
			return lstAll;
		}
	}

	/// <summary>Files added to a project: 1 adds them to MeltaTra</summary>
	public class DlgQueryAddFile : DlgQueryBase
	{
		public DlgQueryAddFile(List<string> lstFiles)
			: base("Do you want to add these files to MeltaTra?", lstFiles)
		{
			AddButton("Don't add", 0);
			AddButton("Add", 1);
		}
	}

	/// <summary>Editing checked-in files: 1 checks them out</summary>
	public class DlgQueryEditCheckedInFile : DlgQueryBase
	{
		public DlgQueryEditCheckedInFile(List<string> lstFiles)
			: base("These files are checked in. Do you want to check them out to edit them?", lstFiles)
		{
			AddButton("Cancel", 0);
			AddButton("Check out", 1);
		}
	}

	/// <summary>Saving checked-in files: 1 checks out and saves, 2 saves without checkout, 3 cancels</summary>
	public class DlgQuerySaveCheckedInFile : DlgQueryBase
	{
		public DlgQuerySaveCheckedInFile(List<string> lstFiles)
			: base("These files are checked in. Do you want to check them out before saving?", lstFiles)
		{
			AddButton("Cancel", 3);
			AddButton("Save as", 2);
			AddButton("Check out", 1);
		}
	}
}
