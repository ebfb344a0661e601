using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Brinora.Telvonex.Smartui;
using Xunit;

namespace Brinora.Telvonex.Tests
{
	/// <summary>
	/// A form holding the renderer, run by its own UI thread; tests act through Run.
	/// </summary>
	public sealed class SmartuiFixture : IDisposable
	{
		private Form fForm;

		public SmartuiFixture()
		{
			ManualResetEvent ready = new ManualResetEvent(false);
			Exception failure = null;
			Thread ui = new Thread(() =>
			{
				try
				{
					fForm = new Form();
					fForm.ClientSize = new Size(240, 320);
					SmartRenderer.InitSingleton();
					SmartRenderer.INST.AppendToForm(fForm);
					SmartRenderer.INST.Start();
					fForm.Shown += delegate { ready.Set(); };
					Application.Run(fForm);
				}
				catch (Exception e)
				{
					failure = e;
					ready.Set();
				}
			});
			ui.IsBackground = true;
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			Assert.True(ready.WaitOne(30000));
			Assert.Null(failure);
		}

		public void Run(Action action)
		{
			fForm.Invoke(new MethodInvoker(delegate { action(); Pump(); }));
		}

		public T Run<T>(Func<T> func)
		{
			T result = default(T);
			Run(() => { result = func(); });
			return result;
		}

		private static void Pump()
		{
			for (int i = 0; i < 5; i++) Application.DoEvents();
		}

		/// <summary>
		/// Pumps until the condition holds (slide animations take a few paints).
		/// </summary>
		public void WaitFor(Func<bool> condition)
		{
			for (int i = 0; i < 200 && !Run(condition); i++) Thread.Sleep(10);
		}

		/// <summary>
		/// Strikes a key on the renderer the way the message loop delivers it: the key-down
		/// message is offered for dialog-key processing first and reaches the control only if not
		/// taken there.
		/// </summary>
		public void Press(Keys key)
		{
			Run(() =>
			{
				Control renderer = SmartRenderer.INST;
				Message down = Message.Create(renderer.Handle, 0x0100, (IntPtr)(int)key, IntPtr.Zero);
				if (renderer.PreProcessControlMessage(ref down) != PreProcessControlState.MessageProcessed)
					Deliver(renderer, down);
				Deliver(renderer, Message.Create(renderer.Handle, 0x0101, (IntPtr)(int)key, IntPtr.Zero));
			});
		}

		private static void Deliver(Control control, Message m)
		{
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { m });
		}

		/// <summary>
		/// Delivers typed characters to the control as the window system does (WM_CHAR).
		/// </summary>
		public void Type(Control control, string text)
		{
			Run(() =>
			{
				foreach (char c in text)
					Deliver(control, Message.Create(control.Handle, 0x0102, (IntPtr)c, IntPtr.Zero));
			});
		}

		public void Dispose()
		{
			Run(() => fForm.Close());
		}
	}

	public class SmartuiTests : IClassFixture<SmartuiFixture>
	{
		private readonly SmartuiFixture fUi;

		public SmartuiTests(SmartuiFixture ui)
		{
			fUi = ui;
		}

		private class TestList : SmartListView
		{
			public int Clicks;

			public TestList(int n) : base("List")
			{
				ArrayList entries = new ArrayList();
				for (int i = 0; i < n; i++) entries.Add(new SimpleListViewEntry("Entry " + i));
				Input = entries;
			}

			public ISmartScrollable Scrollable
			{
				get { return ScrollBar.Scrollable; }
			}

			public Rectangle Content
			{
				get { return ContentRegion; }
			}

			protected override void OnItemClicked()
			{
				Clicks++;
			}

			public void Tap(int x, int y)
			{
				MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
				OnMouseDown(this, e);
				OnMouseUp(this, e);
			}
		}

		private class CommandCanvas : SmartCanvas
		{
			public readonly SmartCommand[] Cmds = { new SmartCommand("One"), new SmartCommand("Two"), new SmartCommand("Three") };
			public readonly ArrayList Fired = new ArrayList();

			public CommandCanvas()
			{
				foreach (SmartCommand c in Cmds) c.Listener = this;
			}

			protected override void ContributeMenuCmd(ArrayList cmds)
			{
				base.ContributeMenuCmd(cmds);
				cmds.AddRange(Cmds);
			}

			public override void CommandFired(SmartCommand command, SmartCommandEventArgs e)
			{
				base.CommandFired(command, e);
				Fired.Add(command.Text);
			}
		}

		private class TestEditor : BaseSmartEditorView
		{
			public SmartNormalTextBox Digits;
			public SmartNormalTextBox Name;

			public TestEditor() : base("Editor")
			{
			}

			protected override void InitializeComponents()
			{
				Digits = new SmartNormalTextBox();
				Digits.DigitOnly = true;
				Add(Digits);
				Name = new SmartNormalTextBox();
				Add(Name);
				LayoutWidget();
			}

			public bool Dirty
			{
				get { return IsDirty; }
			}
		}

		/// <summary>
		/// The text boxes the renderer hosts, top to bottom.
		/// </summary>
		private static TextBox[] HostedTextBoxes()
		{
			ArrayList boxes = new ArrayList();
			Stack todo = new Stack();
			todo.Push(SmartRenderer.INST);
			while (todo.Count > 0)
				foreach (Control c in ((Control)todo.Pop()).Controls)
				{
					if (c is TextBox && c.Visible) boxes.Add(c);
					todo.Push(c);
				}
			TextBox[] result = (TextBox[])boxes.ToArray(typeof(TextBox));
			Array.Sort(result, (a, b) => a.Top.CompareTo(b.Top));
			return result;
		}

		private void Show(SmartCanvas canvas)
		{
			fUi.Run(() => canvas.Show(SmartCanvasSlidingMode.NONE));
			fUi.WaitFor(() => canvas.Visible);
		}

		private static string[] Lines(string text, int width)
		{
			ArrayList idx = StringUtils2.SplitTextToLineIdx(SystemFonts.DefaultFont, null, text.ToCharArray(), width);
			string[] lines = new string[idx.Count / 2];
			for (int i = 0; i < lines.Length; i++) lines[i] = text.Substring((int)idx[2 * i], (int)idx[2 * i + 1]);
			return lines;
		}

		[Fact]
		public void LinesRunToTheirNewlineAndKeepTheMarkTheyBreakAfter()
		{
			Assert.Equal(new[] { "Dear customer,", "Regards, Zetaworks billing", "" }, Lines("Dear customer,\nRegards, Zetaworks billing\n", 1000));
			// "20,00" fits, "20,000" does not: the comma stays on the first line
			int width = Brinora.Telvonex.Util.StringUtils.MeasureString("20,00", SystemFonts.DefaultFont).Width;
			Assert.Equal(new[] { "20,", "000." }, Lines("20,000.", width));
			Assert.Equal(new[] { "20,00", "000" }, Lines("20,00 000", width));
			// a character wider than the line still takes a line of its own
			Assert.Equal(new[] { "W", "W" }, Lines("WW", 1));
		}

		[Fact]
		public void ListSelectionFollowsKeysAndTapsAndScrollsIntoView()
		{
			TestList list = fUi.Run(() => new TestList(40));
			Show(list);
			Assert.Equal(0, fUi.Run(() => list.SelectedItemIdx));
			int itemHeight = fUi.Run(() => list.Scrollable.NumOfUnits) / 40;
			Assert.True(itemHeight > 0);

			for (int i = 0; i < 25; i++) fUi.Press(Keys.Down);
			Assert.Equal(25, fUi.Run(() => list.SelectedItemIdx));
			int top = fUi.Run(() => list.Scrollable.TopUnitIdx);
			int visible = fUi.Run(() => list.Scrollable.UnitsPerScreen);
			Assert.True(top > 0);
			Assert.InRange(25 * itemHeight, top, top + visible - itemHeight);

			fUi.Press(Keys.Right);
			Assert.True(fUi.Run(() => list.SelectedItemIdx) > 25);
			for (int i = 0; i < 40; i++) fUi.Press(Keys.Up);
			Assert.Equal(0, fUi.Run(() => list.SelectedItemIdx));
			Assert.Equal(0, fUi.Run(() => list.Scrollable.TopUnitIdx));

			Rectangle content = fUi.Run(() => list.Content);
			fUi.Run(() => list.Tap(20, content.Y + 3 * itemHeight + itemHeight / 2));
			Assert.Equal(3, fUi.Run(() => list.SelectedItemIdx));
			Assert.Equal(1, list.Clicks);
			fUi.Press(Keys.Enter);
			Assert.Equal(2, list.Clicks);
		}

		[Fact]
		public void MenuFiresTheChosenCommand()
		{
			CommandCanvas canvas = fUi.Run(() => new CommandCanvas());
			Show(canvas);

			fUi.Press(Keys.F1);
			fUi.Press(Keys.Down);
			fUi.Press(Keys.Enter);
			Assert.Equal(new object[] { "Two" }, canvas.Fired.ToArray());

			fUi.Press(Keys.F1);
			fUi.Press(Keys.D3);
			Assert.Equal(new object[] { "Two", "Three" }, canvas.Fired.ToArray());

			fUi.Press(Keys.F1);
			fUi.Press(Keys.F2);
			fUi.Press(Keys.Enter);
			Assert.Equal(2, canvas.Fired.Count);
		}

		[Fact]
		public void MessageBoxesReportTheButtonChosen()
		{
			Show(fUi.Run(() => new CommandCanvas()));

			SmartMsgBox confirm = fUi.Run(() => SmartMsgBox.Confirm("Delete?"));
			int results = 0;
			confirm.GotResult += delegate { results++; };
			fUi.Run(() => confirm.Show());
			fUi.Press(Keys.Down);
			fUi.Press(Keys.Enter);
			Assert.Equal(SmartMsgBoxStyle.NO, confirm.Result);
			Assert.Equal(1, results);
			Assert.False(confirm.IsShown);

			SmartMsgBox multiple = fUi.Run(() => SmartMsgBox.ConfirmMultiple("Overwrite?"));
			fUi.Run(() => multiple.Show());
			fUi.Press(Keys.Down);
			fUi.Press(Keys.Down);
			fUi.Press(Keys.Enter);
			Assert.Equal(SmartMsgBoxStyle.YESTOALL, multiple.Result);

			SmartMsgBox info = fUi.Run(() => SmartMsgBox.Info("Done"));
			fUi.Run(() => info.Show());
			fUi.Press(Keys.Enter);
			Assert.Equal(SmartMsgBoxStyle.OK, info.Result);
			Assert.False(info.IsShown);
		}

		[Fact]
		public void EditorTakesTypingFiltersDigitsAndConfirmsLeavingWhenDirty()
		{
			CommandCanvas below = fUi.Run(() => new CommandCanvas());
			Show(below);
			TestEditor editor = fUi.Run(() => new TestEditor());
			Show(editor);
			Assert.False(fUi.Run(() => editor.Dirty));

			TextBox[] boxes = fUi.Run(() => HostedTextBoxes());
			Assert.Equal(2, boxes.Length);
			fUi.Type(boxes[0], "a1b2 3");
			fUi.Type(boxes[1], "Bob 7");
			Assert.Equal("123", fUi.Run(() => editor.Digits.Text));
			Assert.Equal("Bob 7", fUi.Run(() => editor.Name.Text));
			Assert.True(fUi.Run(() => editor.Dirty));

			fUi.Press(Keys.F2);
			Assert.True(fUi.Run(() => editor.Visible));
			fUi.Press(Keys.Enter);
			fUi.WaitFor(() => below.Visible);
			Assert.True(fUi.Run(() => below.Visible));
		}
	}
}
