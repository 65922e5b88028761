using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;
using System.Windows.Forms;

namespace WinFormsApp1
{
    public partial class Form1 : Form
    {
        // ===========================================================
        // SECTION: Theme, controls and accounts
        // ===========================================================
        private static readonly Color ThemeStealthFormBackground = Color.FromArgb(22, 24, 29);
        private static readonly Color ThemeStealthControlBackground = Color.FromArgb(38, 41, 48);
        private static readonly Color ThemeStealthAccent = Color.FromArgb(0, 122, 204);
        private static readonly Color ThemeStealthText = Color.FromArgb(220, 223, 228);
        private readonly Color stealthInstructionForeColor = Color.FromArgb(140, 146, 156);

        private Panel panelLogin, panelRegister, panelTermsAndConditions;
        private TextBox txtLoginUsername, txtLoginPassword;
        private Button btnLogin, btnCreateAccount, btnShowTerms;
        private Label lblLoginStatus;
        private Label lblRegisterTitle, lblRegisterOtp, lblRegisterStatus;
        private TextBox txtRegisterUsername, txtRegisterPassword, txtRegisterConfirmPassword, txtRegisterEmail, txtRegisterApiKey, txtRegisterOtp;
        private Button btnSendOtp, btnRegister, btnBackToLoginFromRegister, btnBackToLoginFromTerms;
        private RichTextBox rtbTerms;

        private const string GeminiApiKeyUrl = "https://aistudio.google.com/app/apikey";
        private const int PasswordHashIterations = 100000;
        private static readonly string AccountsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WinFormsApp1", "accounts.json");
        private string pendingOtp, pendingOtpEmail;

        public class UserAccount
        {
            public string Username { get; set; }
            public string Email { get; set; }
            public string GeminiApiKey { get; set; }
            public string PasswordSalt { get; set; }
            public string PasswordHash { get; set; }
        }

        public Form1()
        {
            Text = "WinFormsApp1";
            ClientSize = new Size(460, 720);
            BackColor = ThemeStealthFormBackground;

            InitializeLoginPanelControls();
            InitializeRegistrationPanelControls();
            InitializeTermsPanelControls();

            btnSendOtp.Click += btnSendOtp_Click;
            btnRegister.Click += btnRegister_Click;
            btnBackToLoginFromRegister.Click += (s, e) => ShowPanel(panelLogin);
            btnBackToLoginFromTerms.Click += (s, e) => ShowPanel(panelLogin);
            ShowPanel(panelLogin);
        }

        // ===========================================================
        // SECTION: Login Panel Controls
        // ===========================================================
        private void InitializeLoginPanelControls()
        {
            panelLogin = new Panel
            {
                Name = "panelLogin",
                BackColor = ThemeStealthFormBackground,
                Padding = new Padding(20),
                Dock = DockStyle.Fill
            };

            var lblLoginTitle = new Label { Text = "Login", Font = new Font("Segoe UI", 18, FontStyle.Bold), ForeColor = ThemeStealthAccent, AutoSize = true, Anchor = AnchorStyles.None, Margin = new Padding(0, 0, 0, 20) };
            var lblLoginUsername = new Label { Text = "Username:", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2) };
            txtLoginUsername = new TextBox { Font = new Font("Segoe UI", 10F), BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Margin = new Padding(0, 0, 0, 10), TabIndex = 0 };
            var lblLoginPassword = new Label { Text = "Password:", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2) };
            txtLoginPassword = new TextBox { Font = new Font("Segoe UI", 10F), PasswordChar = '●', BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Margin = new Padding(0, 0, 0, 15), TabIndex = 1 };
            btnLogin = new Button { Text = "Login", Font = new Font("Segoe UI", 10F, FontStyle.Bold), Size = new Size(250, 35), Cursor = Cursors.Default, TabIndex = 2 };
            ApplyButtonTheme(btnLogin, true);
            btnLogin.Click += btnLogin_Click;
            btnCreateAccount = new Button { Text = "Create a New Account", Font = new Font("Segoe UI", 10F), Size = new Size(250, 35), Cursor = Cursors.Default, Margin = new Padding(0, 10, 0, 0), TabIndex = 3 };
            ApplyButtonTheme(btnCreateAccount, false);
            btnCreateAccount.Click += (s, e) => ShowPanel(panelRegister);
            btnShowTerms = new Button { Text = "Terms and Conditions", AutoSize = true, FlatStyle = FlatStyle.Flat, ForeColor = ThemeStealthAccent, Cursor = Cursors.Default, Anchor = AnchorStyles.None, Margin = new Padding(0, 8, 0, 0), TabIndex = 4 };
            btnShowTerms.FlatAppearance.BorderSize = 0;
            btnShowTerms.Click += (s, e) => ShowPanel(panelTermsAndConditions);
            lblLoginStatus = new Label { Text = "Please enter your username and password.", ForeColor = stealthInstructionForeColor, Font = new Font("Segoe UI", 9F), AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Margin = new Padding(0, 8, 0, 0), Height = 40 };

            // Anchor None centres the auto-sized field flow in the middle row.
            FlowLayoutPanel loginFlow = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Anchor = AnchorStyles.None, WrapContents = false };
            loginFlow.Controls.AddRange(new Control[] {
                lblLoginUsername, txtLoginUsername,
                lblLoginPassword, txtLoginPassword,
                btnLogin, btnCreateAccount, btnShowTerms
            });

            // Rows: title (auto), fields and buttons (all remaining height), status (auto).
            TableLayoutPanel loginLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, BackColor = Color.Transparent };
            loginLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            loginLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            loginLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            loginLayout.Controls.Add(lblLoginTitle, 0, 0);
            loginLayout.Controls.Add(loginFlow, 0, 1);
            loginLayout.Controls.Add(lblLoginStatus, 0, 2);

            panelLogin.Controls.Add(loginLayout);
            Controls.Add(panelLogin);
        }

        // ===========================================================
        // SECTION: Shared helpers
        // ===========================================================
        private void ShowPanel(Panel panel)
        {
            foreach (Panel p in new[] { panelLogin, panelRegister, panelTermsAndConditions })
                p.Visible = p == panel;
        }

        private void ApplyButtonTheme(Button button, bool isPrimary)
        {
            button.FlatStyle = FlatStyle.Flat;
            button.BackColor = isPrimary ? ThemeStealthAccent : ThemeStealthControlBackground;
            button.ForeColor = isPrimary ? Color.White : ThemeStealthText;
            button.FlatAppearance.BorderColor = isPrimary ? ThemeStealthAccent : ThemeStealthText;
            button.FlatAppearance.BorderSize = isPrimary ? 0 : 1;
        }

        private void PopulateTermsBox()
        {
            rtbTerms.Text =
                "1. Use of the program\nYou may use this program for your own lawful purposes, and you are responsible for how you use it.\n\n" +
                "2. Your Gemini API key\nThe key you enter is yours: its use falls under the terms of its provider, Google, and any charges for it are yours.\n\n" +
                "3. Your account data\nYour username, email and API key are kept in your application-data folder on this computer; your password only as a salted hash.\n\n" +
                "4. No warranty\nThe program is provided \"as is\", without warranty of any kind.";
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(bytes);
            return bytes;
        }

        private static string HashPassword(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, PasswordHashIterations))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }

        private static List<UserAccount> LoadAccounts() =>
            File.Exists(AccountsFile) ? JsonSerializer.Deserialize<List<UserAccount>>(File.ReadAllText(AccountsFile)) : new List<UserAccount>();

        private static UserAccount FindAccount(string username) =>
            LoadAccounts().FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));

        // ===========================================================
        // SECTION: Event handlers
        // ===========================================================
        private void llblGetApiKey_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Mono's shell-execute of an address fails on Unix, so the opener is started directly there.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start(new ProcessStartInfo("xdg-open", GeminiApiKeyUrl) { UseShellExecute = false });
            else
                Process.Start(new ProcessStartInfo(GeminiApiKeyUrl) { UseShellExecute = true });
        }

        private void btnSendOtp_Click(object sender, EventArgs e)
        {
            string username = txtRegisterUsername.Text.Trim();
            string email = txtRegisterEmail.Text.Trim();
            string password = txtRegisterPassword.Text;
            if (new[] { username, password, txtRegisterConfirmPassword.Text, email, txtRegisterApiKey.Text }.Any(string.IsNullOrWhiteSpace))
                lblRegisterStatus.Text = "Please fill out all fields.";
            else if (password.Length < 8)
                lblRegisterStatus.Text = "Password must be at least 8 characters.";
            else if (password != txtRegisterConfirmPassword.Text)
                lblRegisterStatus.Text = "Passwords do not match.";
            else if (FindAccount(username) != null)
                lblRegisterStatus.Text = "That username is already taken.";
            else
            {
                string code = (BitConverter.ToUInt32(RandomBytes(4), 0) % 1000000).ToString("D6");
                try
                {
                    // Host, port and sender come from system.net/mailSettings/smtp in the config file.
                    using (var client = new SmtpClient())
                    using (var message = new MailMessage { Subject = "Your verification code", Body = $"Your verification code is {code}." })
                    {
                        message.To.Add(email);
                        client.Send(message);
                    }
                }
                catch (Exception ex)
                {
                    lblRegisterStatus.Text = "Could not send the code: " + ex.Message;
                    return;
                }
                pendingOtp = code;
                pendingOtpEmail = email;
                lblRegisterOtp.Visible = txtRegisterOtp.Visible = btnRegister.Visible = true;
                lblRegisterStatus.Text = $"A verification code was sent to {email}.";
            }
        }

        private void btnRegister_Click(object sender, EventArgs e)
        {
            string code = txtRegisterOtp.Text.Trim();
            if (code.Length == 0)
            {
                lblRegisterStatus.Text = "Please enter the verification code.";
                return;
            }
            if (code != pendingOtp || txtRegisterEmail.Text.Trim() != pendingOtpEmail)
            {
                lblRegisterStatus.Text = "Invalid verification code.";
                return;
            }

            byte[] salt = RandomBytes(16);
            List<UserAccount> accounts = LoadAccounts();
            accounts.Add(new UserAccount
            {
                Username = txtRegisterUsername.Text.Trim(),
                Email = pendingOtpEmail,
                GeminiApiKey = txtRegisterApiKey.Text.Trim(),
                PasswordSalt = Convert.ToBase64String(salt),
                PasswordHash = HashPassword(txtRegisterPassword.Text, salt)
            });
            Directory.CreateDirectory(Path.GetDirectoryName(AccountsFile));
            File.WriteAllText(AccountsFile, JsonSerializer.Serialize(accounts));

            pendingOtp = pendingOtpEmail = null;
            txtRegisterOtp.Clear();
            lblRegisterOtp.Visible = txtRegisterOtp.Visible = btnRegister.Visible = false;
            lblRegisterStatus.Text = "Registration successful! You can now log in.";
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            string username = txtLoginUsername.Text.Trim();
            if (username.Length == 0 || txtLoginPassword.Text.Length == 0)
            {
                lblLoginStatus.Text = "Please enter both username and password.";
                return;
            }
            UserAccount account = FindAccount(username);
            if (account == null || HashPassword(txtLoginPassword.Text, Convert.FromBase64String(account.PasswordSalt)) != account.PasswordHash)
                lblLoginStatus.Text = "Invalid username or password.";
            else
                lblLoginStatus.Text = $"Signed in as {account.Username}.";
        }
    }
}
