using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Answers the modal dialogs that a setup shows, in turn, from a timer on the setup's own thread:
/// each answer gets the next dialog once it is shown.
/// </summary>
public class DialogAnswers : IDisposable
{
	private readonly Timer mTimer = new Timer();
	private readonly Queue<Action<Form>> mAnswers;
	private readonly HashSet<Form> mAnswered = new HashSet<Form>();

	public DialogAnswers(params Action<Form>[] answers)
	{
		mAnswers = new Queue<Action<Form>>(answers);
		mTimer.Interval = 300;
		mTimer.Tick += delegate
		{
			Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
			if ((form != null) && (mAnswers.Count > 0) && mAnswered.Add(form))
				mAnswers.Dequeue()(form);
		};
		mTimer.Start();
	}

	public static T Find<T>(Form form, Func<T, bool> match) where T : Control
	{
		return All(form).OfType<T>().First(match);
	}

	public static T Find<T>(Form form, string name) where T : Control
	{
		return Find<T>(form, c => c.Name == name);
	}

	private static IEnumerable<Control> All(Control parent)
	{
		foreach (Control c in parent.Controls)
		{
			yield return c;
			foreach (Control child in All(c))
				yield return child;
		}
	}

	/// <summary>Chooses the named files of the dialog's folder and opens them.</summary>
	public static Action<Form> OpenFiles(params string[] names)
	{
		return form =>
		{
			Find<ComboBox>(form, c => c.DropDownStyle == ComboBoxStyle.DropDown).Text =
				string.Join(" ", names.Select(n => "\"" + n + "\""));
			Click(form, "Open");
		};
	}

	public static void Click(Form form, string text)
	{
		Find<Button>(form, b => b.Text == text).PerformClick();
	}

	public void Dispose()
	{
		mTimer.Dispose();
	}
}
