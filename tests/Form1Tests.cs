using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinFormsApp1.Tests
{
    // Each test shows the real Form1 and clicks its buttons as a user would.
    public class Form1Tests
    {
        private static T Get<T>(Form1 form, string field) =>
            (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        private static void Click(Form1 form, string button) => Get<Button>(form, button).PerformClick();

        private static void Type(Form1 form, string textBox, string text) => Get<TextBox>(form, textBox).Text = text;

        private static Form1 Open()
        {
            var form = new Form1();
            form.Show();
            return form;
        }

        private static void FillRegister(Form1 form, string username, string password, string confirm, string apiKey = "test-key")
        {
            Type(form, "txtRegisterUsername", username);
            Type(form, "txtRegisterPassword", password);
            Type(form, "txtRegisterConfirmPassword", confirm);
            Type(form, "txtRegisterEmail", username + "@example.org");
            Type(form, "txtRegisterApiKey", apiKey);
        }

        private static IEnumerable<Control> Descendants(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        [Fact]
        public void OpensOnLoginScreenInDarkTheme()
        {
            using (var form = Open())
            {
                Assert.True(Get<Panel>(form, "panelLogin").Visible);
                Assert.False(Get<Panel>(form, "panelRegister").Visible);
                Assert.False(Get<Panel>(form, "panelTermsAndConditions").Visible);
                Assert.True(form.BackColor.GetBrightness() < 0.2);
            }
        }

        [Fact]
        public void TermsShowReadOnlyTextThenBackToLogin()
        {
            using (var form = Open())
            {
                Click(form, "btnShowTerms");
                var terms = Get<RichTextBox>(form, "rtbTerms");
                Assert.True(terms.Visible && terms.ReadOnly);
                Assert.Contains("Gemini API key", terms.Text);
                Click(form, "btnBackToLoginFromTerms");
                Assert.True(Get<Panel>(form, "panelLogin").Visible && !terms.Visible);
            }
        }

        [Fact]
        public void RegisterBackToLogin()
        {
            using (var form = Open())
            {
                Click(form, "btnCreateAccount");
                Assert.True(Get<Panel>(form, "panelRegister").Visible && !Get<Panel>(form, "panelLogin").Visible);
                Click(form, "btnBackToLoginFromRegister");
                Assert.True(Get<Panel>(form, "panelLogin").Visible && !Get<Panel>(form, "panelRegister").Visible);
            }
        }

        [Fact]
        public void GetApiKeyLinkOpensKeyPageInBrowser()
        {
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
            string log = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("XDG_OPEN_LOG", log);
            using (var form = Open())
            {
                Click(form, "btnCreateAccount");
                LinkLabel link = Descendants(form).OfType<LinkLabel>().Single(l => l.Text == "(Get API Key)");
                typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                for (int i = 0; i < 50 && new FileInfo(log).Length == 0; i++)
                    Thread.Sleep(100);
                Assert.Equal("https://aistudio.google.com/app/apikey", File.ReadAllText(log).Trim());
            }
        }

        [Fact]
        public void RegisterAndLoginRefuseBadInput()
        {
            using (var form = Open())
            {
                var status = Get<Label>(form, "lblRegisterStatus");
                Click(form, "btnCreateAccount");
                FillRegister(form, "someone", "secretpass", "secretpass", apiKey: "");
                Click(form, "btnSendOtp");
                Assert.Equal("Please fill out all fields.", status.Text);
                FillRegister(form, "someone", "short", "short");
                Click(form, "btnSendOtp");
                Assert.Contains("at least 8 characters", status.Text);
                FillRegister(form, "someone", "secretpass", "secretpasz");
                Click(form, "btnSendOtp");
                Assert.Equal("Passwords do not match.", status.Text);
                Assert.False(Get<Button>(form, "btnRegister").Visible);

                Click(form, "btnBackToLoginFromRegister");
                Type(form, "txtLoginUsername", "someone");
                Click(form, "btnLogin");
                Assert.Equal("Please enter both username and password.", Get<Label>(form, "lblLoginStatus").Text);
            }
        }

        // Mails go to a real SMTP server (Debian's python3-aiosmtpd) on the port that App.config names.
        [Fact]
        public void RegistersWithMailedCodeThenSignsIn()
        {
            string username = "user" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string password = "pw-" + username;
            var mail = new StringBuilder();
            var smtp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-u -m aiosmtpd -n -l 127.0.0.1:2526") { UseShellExecute = false, RedirectStandardOutput = true });
            smtp.OutputDataReceived += (s, e) => { lock (mail) mail.AppendLine(e.Data); };
            smtp.BeginOutputReadLine();
            try
            {
                for (int i = 0; i < 100 && !Accepts(2526); i++)
                    Thread.Sleep(100);
                using (var form = Open())
                {
                    var status = Get<Label>(form, "lblRegisterStatus");
                    Click(form, "btnCreateAccount");
                    FillRegister(form, username, password, password);
                    Click(form, "btnSendOtp");
                    Assert.Equal($"A verification code was sent to {username}@example.org.", status.Text);
                    Match match = Match.Empty;
                    for (int i = 0; i < 50 && !match.Success; i++)
                    {
                        Thread.Sleep(100);
                        lock (mail) match = Regex.Match(mail.ToString(), "To: " + username + @"@example\.org[\s\S]*?code is (\d{6})");
                    }
                    Assert.True(match.Success, "no code in the mail: " + mail);
                    string code = match.Groups[1].Value;

                    Click(form, "btnRegister");
                    Assert.Equal("Please enter the verification code.", status.Text);
                    Type(form, "txtRegisterOtp", ((int.Parse(code) + 1) % 1000000).ToString("D6"));
                    Click(form, "btnRegister");
                    Assert.Equal("Invalid verification code.", status.Text);
                    Type(form, "txtRegisterOtp", code);
                    Click(form, "btnRegister");
                    Assert.Equal("Registration successful! You can now log in.", status.Text);
                    Assert.False(Get<Button>(form, "btnRegister").Visible);
                    string accounts = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WinFormsApp1", "accounts.json"));
                    Assert.Contains(username, accounts);
                    Assert.DoesNotContain(password, accounts);

                    Click(form, "btnSendOtp");
                    Assert.Equal("That username is already taken.", status.Text);

                    Click(form, "btnBackToLoginFromRegister");
                    var loginStatus = Get<Label>(form, "lblLoginStatus");
                    Type(form, "txtLoginUsername", username);
                    Type(form, "txtLoginPassword", password + "x");
                    Click(form, "btnLogin");
                    Assert.Equal("Invalid username or password.", loginStatus.Text);
                    Type(form, "txtLoginPassword", password);
                    Click(form, "btnLogin");
                    Assert.Equal($"Signed in as {username}.", loginStatus.Text);
                }
            }
            finally
            {
                smtp.Kill();
            }
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
