using System.Windows.Forms;

namespace Draverix.Common.MessageBox
{
	//-----------------------------------------------------
	/// <summary>
	/// Summary description for Assistant. All the messsage boxes implemented in this class are useful in the workflow application.
	/// </summary>
	//-----------------------------------------------------
	public class Assist
	{
		public Assist ()
		{
			
		}
		//-----------------------------------------------------
		/// <summary>
		/// Displays the warning that the closing action might cause the loss of some data
		/// </summary>
		/// <param name="strErrorToDisplay">Text to display</param>
		//-----------------------------------------------------
		public static void WarningGoBack (string strErrorToDisplay)
		{
			// The caption starts with Constants.ApplicationTitle. Reading it runs the Constants
			// static constructor, so invalid settings there surface here as a type initialization
			// error.
			System.Windows.Forms.MessageBox.Show (strErrorToDisplay, Constants.ApplicationTitle + ": Warning!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
		}
		

		//-----------------------------------------------------
		/// <summary>
		/// Displays the text in argument
		/// </summary>
		/// <param name="strErrorToDisplay">Text to display </param>
		//-----------------------------------------------------
		public static void Message (string strErrorToDisplay)
		{
			System.Windows.Forms.MessageBox.Show (strErrorToDisplay, Constants.ApplicationTitle + ": Information!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);           
		}
		
		//-----------------------------------------------------
		/// <summary>
		/// Returns the answer for the question is in the strErrorToDisplay string
		/// </summary>
		/// <param name="msgText">The question </param>
		/// <returns>Yes(True)/No(False)</returns>
		//-----------------------------------------------------
		public static bool Ask (string msgText)
		{
			// Defaults the focus to No, so pressing Enter declines.
			return Ask (msgText, true);
		}

		/// <summary>
		/// Returns the answer for the question is in the strErrorToDisplay string
		/// </summary>
		/// <param name="msgText">The question</param>
		/// <param name="setFocusOnNoButton"></param>
		/// <returns></returns>
		public static bool Ask (string msgText, bool setFocusOnNoButton)
		{
			// In a YesNo box Button2 is No. Only DialogResult.Yes returns true.
			return System.Windows.Forms.MessageBox.Show (msgText, Constants.ApplicationTitle + ": Intrebare", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, setFocusOnNoButton ? System.Windows.Forms.MessageBoxDefaultButton.Button2 : System.Windows.Forms.MessageBoxDefaultButton.Button1) ==DialogResult.Yes;
		}

		public static DialogResult Ask(string msgText, MessageBoxButtons messageBoxButtons, MessageBoxDefaultButton messageBoxDefaultButton)
		{ 
			// Returns the raw DialogResult, so callers can handle buttons other than Yes and No.
			return System.Windows.Forms.MessageBox.Show(msgText, Constants.ApplicationTitle + ": Intrebare", messageBoxButtons, MessageBoxIcon.Question, messageBoxDefaultButton);
		}
	}
}
