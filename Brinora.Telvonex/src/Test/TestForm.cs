/*
 * Gives a small form for checking the network layer by hand. The constructor sets up the
 * application singleton before it takes the communicator, and only then builds the controls. The
 * Connect and Disconnect buttons call that communicator, and the third button asks the application
 * to exit. Closing the form also ends the whole message loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Brinora.Telvonex.Net;
using Brinora.Telvonex.Core;
using Brinora.Telvonex.Native.Tapi;

namespace Brinora.Telvonex.Test
{
	public class TestForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		
		private ICommunicator fComm;
		private System.Windows.Forms.Button button3;
		private System.Windows.Forms.MainMenu mainMenu1;
		
		/// <summary>
		/// MoApp.INST is only usable after InitSingleton, and Communicator is read only after
		/// Initialize(true) has run. Reordering these lines would read the singleton before it
		/// exists.
		/// </summary>
		public TestForm()
		{
			this.Closed += new EventHandler(TestForm_Closed);
			MoApp.InitSingleton();
			MoApp.INST.Initialize(true);
			
			fComm = MoApp.INST.Communicator;
			InitializeComponent();
		}

		/// <summary>
		/// Closing this form ends the whole application, not just the window.
		/// </summary>
		private void TestForm_Closed(object sender, EventArgs e)
		{
			Application.Exit();
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(25, 72);
            this.button1.Size = new System.Drawing.Size(72, 20);
            this.button1.Text = "Connect";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(25, 111);
            this.button2.Size = new System.Drawing.Size(72, 20);
            this.button2.Text = "Disconnect";
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(41, 159);
            this.button3.Size = new System.Drawing.Size(72, 20);
            this.button3.Text = "Exkt";
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // TestForm
            // 
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Menu = this.mainMenu1;
            this.Text = "TestForm";

		}
		#endregion

		private void button1_Click(object sender, EventArgs e)
		{
			fComm.ConnectToNetwork();
        }

        /// <summary>
        /// Entry point that runs this form as the main window of the message loop.
        /// </summary>
        static public void Main(string[] args)
        {
            Application.Run(new TestForm());
        }

        /// <summary>
        /// Closes the current connection through Disconnect first, then drops the network link with
        /// DisconnectFromNetwork.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            fComm.Disconnect();
            fComm.DisconnectFromNetwork();
        }

        private void button3_Click(object sender, EventArgs e)
        {
            MoApp.INST.Exit();
        }
	}
}
