using System;
using System.Windows.Forms;

using Evdenia.Configuration;
using Evdenia.Properties;
using Evdenia.Utils;

namespace Evdenia.Communication.Tcp;

/// <summary>
/// The dialog to display and manage available connections.
/// </summary>
internal partial class ConnectDialog : Form
{
	/// <summary>
	/// Number of names the list box shows at its designed height.
	/// </summary>
	private const int DefaultConnectionListLength = 6;
	private const int MaxConnectionListLength = 20;

	private readonly ConfigManager _configManager;

	///////////////////////////////////////////////////////////////////////////
	//	constructor
	///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// The constructor that takes a ConfigManager instance
	/// </summary>
	public ConnectDialog(ConfigManager configManager) : this()
	{
		_configManager = configManager;
		// transfer information
		TextBoxRemoteHost.Text = _configManager.Server;
		// The stored port is shown as text so the user can edit it; OK parses it back.
		TextBoxRemotePort.Text = StringUtils.IntToString(_configManager.Port);
		CheckBoxTls.Checked = _configManager.Tls;
		// fill connections
		FillConnections();
	}

	///////////////////////////////////////////////////////////////////////////
	//	event handler
	///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Handles OK button.
	/// </summary>
	private void HandleOkClick(Object eventSender, EventArgs eventArgs)
	{
		// save values
		_configManager.Server = TextBoxRemoteHost.Text;
		// An empty port falls back to 23; any other text goes through StringUtils.StringToInt
		// unchecked here, since OK is only enabled when host and port are non-blank.
		_configManager.Port = TextBoxRemotePort.Text.Length == 0 ? 23 : StringUtils.StringToInt(TextBoxRemotePort.Text);
		_configManager.Tls = CheckBoxTls.Checked;
		// An empty name field leaves the stored connection name unchanged instead of clearing it.
		if (TextBoxConnectionName.Text.Length != 0)
		{
			_configManager.ConnectionName = TextBoxConnectionName.Text;
		}
		// DialogResult.OK comes from the button's DialogResult property, so Close only ends the
		// dialog; Cancel relies on the same setup with DialogResult.Cancel.
		Close();
	}

	/// <summary>
	/// Handles cancel button.
	/// </summary>
	private void HandleCancelClick(Object eventSender, EventArgs eventArgs)
	{
		Close();
	}

	/// <summary>
	/// Loads saved connection.
	/// </summary>
	private void HandleLoadClick(Object eventSender, EventArgs eventArgs)
	{
		// check if something is selected
		if (ListBoxConnections.SelectedIndex < 0)
		{
			return;
		}

		// is supposed to be a connection name
		String connectionName = ListBoxConnections.SelectedItem.ToString();
		// load info
		TextBoxRemoteHost.Text = ConfigManager.GetServerOfConnection(connectionName);
		// The stored port stays text here, so it is parsed only when OK is pressed.
		TextBoxRemotePort.Text = ConfigManager.GetPortOfConnection(connectionName);
		CheckBoxTls.Checked = ConfigManager.GetTlsOfConnection(connectionName);
		// The connection name is filled in too, so OK stores it as the current connection name and
		// Save writes back to the same entry.
		TextBoxConnectionName.Text = connectionName;
		// make sure that the information can be read - else the setting of remote host and data
		// does not do anything to the report
		TextBoxRemoteHost.Focus();
		// remove selection
		ListBoxConnections.SelectedIndex = -1;
		// change avaibility
		HandleSelectedConnectionChanged(ListBoxConnections, EventArgs.Empty);
	}

	/// <summary>
	/// Deletes selected connection
	/// </summary>
	private void HandleDeleteClick(Object eventSender, EventArgs eventArgs)
	{
		// only when something is seleted
		if (ListBoxConnections.SelectedIndex < 0)
		{
			return;
		}
		// delete from file
		ConfigManager.DeleteConnection(ListBoxConnections.SelectedItem.ToString());
		// The item is removed from the list only after it is deleted from the settings, while
		// SelectedIndex still points at it; removing it clears the selection.
		ListBoxConnections.Items.RemoveAt(ListBoxConnections.SelectedIndex);
		// sets the buttons insensitive
		HandleSelectedConnectionChanged(ListBoxConnections, EventArgs.Empty);
	}


	/// <summary>
	/// Saves the combination of the application under the connection name
	/// given.
	/// </summary>
	private void HandleSaveClick(Object eventSender, EventArgs eventArgs)
	{
		// only add if the ConnectionList does not contain the name so far
		Boolean addIt = true;
		// not allowed in connection name
		if (TextBoxConnectionName.Text.Contains(@"\"))
		{
			// A backslash is rejected before anything is written, so no connection is saved under
			// such a name.
			MessageBox.Show(this, String.Format(System.Globalization.CultureInfo.InvariantCulture, Strings.NameCantContainCharacter, TextBoxConnectionName.Text, @"\"), Strings.UnallowedCharacter, MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}
		// check if name existing already
		foreach (Object connection in ListBoxConnections.Items)
		{
			// A name that already exists is not added to the list again, but SaveConnection below
			// still runs, so saving under an existing name overwrites its stored values.
			if (StringUtils.Equals(TextBoxConnectionName.Text, connection.ToString()))
			{
				addIt = false;
				break;
			}
		}
		// save connection in file
		ConfigManager.SaveConnection(TextBoxConnectionName.Text, TextBoxRemoteHost.Text, TextBoxRemotePort.Text, CheckBoxTls.Checked);
		if (addIt)
		{
			// add to list
			ListBoxConnections.Items.Add(TextBoxConnectionName.Text);
		}
		// clear all fields
		TextBoxRemoteHost.Text = null;
		// Clearing the fields raises TextChanged, which disables OK and Save until new values are
		// entered.
		TextBoxRemotePort.Text = null;
		TextBoxConnectionName.Text = null;
		CheckBoxTls.Checked = false;
		// change availability
		HandleSelectedConnectionChanged(ListBoxConnections, EventArgs.Empty);
	}


	/// <summary>
	/// Enables/Disables necessary buttons and leaves the focus at the Load button if a connection is selected or at ok button otherwise
	/// </summary>
	private void HandleSelectedConnectionChanged(Object eventSender, EventArgs eventArgs)
	{
		// SelectedIndex is -1 when nothing is selected, which is also the state Load and Delete
		// leave behind.
		Boolean isSomethingSelected = ListBoxConnections.SelectedIndex > -1;
		ButtonLoad.Enabled = isSomethingSelected;
		ButtonDelete.Enabled = isSomethingSelected;
		// if something is selected, then make load the accept button, otherwise set it to ok button
		// this way, when a user selects something and presses enter (or space) this connection will be loaded
		// if user selects something and double clicks this connection will be loaded aswell
		AcceptButton = isSomethingSelected ? ButtonLoad : ButtonOk;
	}

	/// <summary>
	/// Load the selected connection by double clicking it
	/// </summary>
	private void HandleConnectionsDoubleClick(Object eventSender, EventArgs eventArgs)
	{
		// Double-click goes through the same path as the Load button, including its check that
		// something is selected.
		HandleLoadClick(ButtonLoad, EventArgs.Empty);
	}

	/// <summary>
	/// Selects all text in ServerName textfield
	/// </summary>
	private void HandleRemoteHostEnter(Object eventSender, EventArgs eventArgs)
	{
		TextBoxRemoteHost.SelectAll();
	}

	/// <summary>
	/// Selects all text in ServerPort textfield
	/// </summary>
	private void HandleRemotePortEnter(Object eventSender, EventArgs eventArgs)
	{
		TextBoxRemotePort.SelectAll();
	}

	///////////////////////////////////////////////////////////////////////////
	//	methods
	///////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// Fills the connections in this dialog listbox.
	/// </summary>
	private void FillConnections()
	{
		// increase size of listbox if there are more names to show
		String[] connections = ConfigManager.GetConnectionNames();
		// increase the list box by the needed amount so that all connection names are visible
		if (connections.Length > DefaultConnectionListLength)
		{
			// The list grows only past 6 names and stops at 20; for example, 9 names add 3 item
			// heights, and 25 names add 14, with the rest reached by scrolling.
			int listLength = connections.Length < MaxConnectionListLength ? connections.Length : MaxConnectionListLength;
			ListBoxConnections.Height += (listLength - DefaultConnectionListLength) * ListBoxConnections.ItemHeight;
		}
		// fill connection names into the listbox
		foreach (String connection in connections)
		{
			ListBoxConnections.Items.Add(connection);
		}
	}

	/// <summary>
	/// Is triggered whenever a connection text field is changed (used to evaluate the valid state of save and ok buton)
	/// </summary>
	private void HandleTextChanged(Object eventSender, EventArgs eventArgs)
	{
		// enables OK only if server is set
		ButtonOk.Enabled = !String.IsNullOrWhiteSpace(TextBoxRemoteHost.Text) && !String.IsNullOrWhiteSpace(TextBoxRemotePort.Text);
		// enable save only if connection name is set
		ButtonSave.Enabled = !String.IsNullOrWhiteSpace(TextBoxRemoteHost.Text) && !String.IsNullOrWhiteSpace(TextBoxConnectionName.Text) && !String.IsNullOrWhiteSpace(TextBoxRemotePort.Text);
	}
}
