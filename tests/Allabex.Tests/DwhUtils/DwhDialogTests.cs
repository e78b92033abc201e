/*
 * Opens the message box and zip helper dialogs in real windows through Dialogs.Run. Run performs
 * the call on a UI thread of its own and answers the first visible form by clicking a button. The
 * Dialogs collection disables parallel runs, because these tests share the display and the static
 * KSMessageBox.EmailAdress. Texts flattens a form into one string so that its layout can be
 * compared directly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Allabex.DwhCore.Exceptions;
using Allabex.DwhCore.Logging;
using Allabex.DwhCore.MessageBox;
using Allabex.DwhCore.Utils;
using Xunit;

namespace Allabex.Tests
{
	/// <summary>
	/// 006's message boxes in real windows, answered from the test.
	/// </summary>
	[Collection("Dialogs")]
	public class DwhDialogTests
	{
		/// <summary>
		/// Controls arrive in the depth-first order of Dialogs.All, and empty texts are skipped, so
		/// a form reads as its caption, then its buttons, then its message.
		/// </summary>
		static string Texts(Form form) => form.Text + "|" + string.Join("|", Dialogs.All(form).Where(c => c.Visible && c.Text != "").Select(c => c.Text));

		[Fact]
		public void MessageBoxesShowAndReturnTheClickedButton()
		{
			string seen = null;
			var answer = Dialogs.Run(() => KSMessageBox.Show("Сохранить изменения?", "Вопрос", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question),
				form => { seen = Texts(form); Dialogs.Click(form, "Нет"); });
			Assert.Equal(DialogResult.No, answer);
			// The caption ends with the title after ": ". The YesNoCancel buttons are listed in
			// reverse, before the message.
			Assert.EndsWith(": Вопрос|Отмена|Нет|Да|Сохранить изменения?", seen);

			KSMessageBox.EmailAdress = "support@example.com";
			var error = new InvalidOperationException("диск полон");
			// When given an exception and a mail address, Show switches to KSExMessageBoxForm,
			// shows the exception type and message, and offers the send-to-developer link.
			answer = Dialogs.Run(() => KSMessageBox.Show("Не удалось сохранить", error, null),
				form => { seen = form.GetType().Name + "|" + Texts(form); Dialogs.Click(form, "OK"); });
			Assert.Equal(DialogResult.OK, answer);
			Assert.StartsWith("KSExMessageBoxForm|", seen);
			Assert.Contains("|Не удалось сохранить|", seen);
			Assert.Contains("System.InvalidOperationException: диск полон", seen);
			Assert.Contains("|Отправить сообщение об ошибке разработчику", seen);

			// ShowAndLogError shows the KSException's message and logs it; with no address set the mail link stays hidden
			KSMessageBox.EmailAdress = "";
			// ShowAndLogError writes to the default log, so the default logger is created first.
			Loggers.CreateDefaultLogger();
			string mark = Guid.NewGuid().ToString("N");
			Dialogs.Run(() => { ErrorHelper.ShowAndLogError("Ошибка " + mark, new KSException("Нет связи с сервером")); return 0; },
				form => { seen = Texts(form); Dialogs.Click(form, "OK"); });
			Assert.Contains("Нет связи с сервером", seen);
			Assert.DoesNotContain("Отправить сообщение", seen);
			// The caller's text reaches the log even though the window shows the KSException
			// message.
			Assert.Contains("Ошибка " + mark, DwhUtilsTests.ReadDefaultLog());
			// an ordinary exception: the caller's message is shown
			Dialogs.Run(() => { ErrorHelper.ShowAndLogError("Файл не открыт", new FileNotFoundException("нет файла")); return 0; },
				form => { seen = Texts(form); Dialogs.Click(form, "OK"); });
			Assert.Contains("|Файл не открыт", seen);
		}

		[Fact]
		public void ZipHandlerPacksFilesAndFoldersAndRefusesAWrongPassword()
		{
			string dir = Path.Combine(Path.GetTempPath(), "allabex-zip-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
			Directory.CreateDirectory(Path.Combine(dir, "src", "empty"));
			string file = Path.Combine(dir, "src", "a.txt");
			File.WriteAllText(file, "строка данных " + new string('x', 1000));
			File.WriteAllText(Path.Combine(dir, "src", "sub", "b.txt"), "вложенный файл");

			// Zip returns the CRC of the uncompressed file. UnZip drops the trailing .zip from the
			// target name, so back.txt.zip yields back.txt.
			long crc = KSZipHandler.Zip(file, Path.Combine(dir, "a.zip"));
			Assert.Equal(KSZipHandler.GetUnZippedCRC32(file), crc);
			KSZipHandler.UnZip(Path.Combine(dir, "a.zip"), Path.Combine(dir, "back.txt.zip"));
			Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(dir, "back.txt")));

			// A password-protected directory archive keeps subfolders and empty folders, and the
			// CRC of a restored file matches the one taken before zipping.
			Assert.True(KSZipHandler.ZipDirectory(Path.Combine(dir, "src"), Path.Combine(dir, "src.zip"), "пароль1"));
			Assert.True(KSZipHandler.UnZipToDirectory(Path.Combine(dir, "src.zip"), Path.Combine(dir, "out"), "пароль1"));
			Assert.Equal("вложенный файл", File.ReadAllText(Path.Combine(dir, "out", "sub", "b.txt")));
			Assert.Equal(crc, KSZipHandler.GetUnZippedCRC32(Path.Combine(dir, "out", "a.txt")));
			Assert.True(Directory.Exists(Path.Combine(dir, "out", "empty")));

			// a wrong password: the code's error box, and false
			string seen = null;
			bool unzipped = Dialogs.Run(() => KSZipHandler.UnZipToDirectory(Path.Combine(dir, "src.zip"), Path.Combine(dir, "bad"), "пароль2"),
				form => { seen = (string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form); Dialogs.Click(form, "OK"); });
			Assert.False(unzipped);
			Assert.StartsWith("Ошибка распаковки файла " + Path.Combine(dir, "src.zip"), seen);
			Directory.Delete(dir, true);
		}
	}
}
