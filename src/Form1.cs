/*
 * Builds two full-window screens, a registration form and a terms-and-conditions view, and adds
 * both to the form hidden and docked to fill it. The registration screen is a four-row table: a
 * title, a scrollable and centred column of input fields, a stack of buttons, and a status line.
 * Its verification-code label, code box and register button start hidden, so at first only the
 * Send OTP action appears. The terms screen is a three-row table holding a title, a read-only text
 * box filled by PopulateTermsBox, and a back button. Neither method wires up button clicks except
 * the API-key link.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;

namespace WinFormsApp1
{
    public partial class Form1 : Form
    {
        // ===========================================================
        // SECTION: Registration Panel Controls
        // ===========================================================
        private void InitializeRegistrationPanelControls()
        {
            // MAIN PANEL
            panelRegister = new Panel
            {
                Name = "panelRegister",
                BackColor = ThemeStealthFormBackground,
                Padding = new Padding(20),
                Visible = false,
                Dock = DockStyle.Fill
            };

            // The title's bottom margin of 20 separates it from the scrollable field area in the
            // table row below.
            lblRegisterTitle = new Label { Text = "Create a New Account", Font = new Font("Segoe UI", 18, FontStyle.Bold), ForeColor = ThemeStealthAccent, AutoSize = true, Margin = new Padding(0, 0, 0, 20) };
            var lblRegisterUsername = new Label { Text = "Username:", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2) };
            // In a top-down FlowLayoutPanel, Anchor None centres each text box horizontally within
            // the column width. The labels use Anchor Left, so they stay flush left above their
            // boxes.
            txtRegisterUsername = new TextBox { Font = new Font("Segoe UI", 10F), BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Anchor = AnchorStyles.None, Margin = new Padding(0, 0, 0, 10), TabIndex = 0 };
            var lblRegisterPassword = new Label { Text = "Password (min 8 characters):", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2) };
            // PasswordChar masks the typed characters. The confirm box below uses the same mask.
            txtRegisterPassword = new TextBox { Font = new Font("Segoe UI", 10F), PasswordChar = '●', BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Anchor = AnchorStyles.None, Margin = new Padding(0, 0, 0, 10), TabIndex = 1 };
            var lblRegisterConfirmPassword = new Label { Text = "Confirm Password:", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2) };
            txtRegisterConfirmPassword = new TextBox { Font = new Font("Segoe UI", 10F), PasswordChar = '●', BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Anchor = AnchorStyles.None, Margin = new Padding(0, 0, 0, 10), TabIndex = 2 };
            var lblRegisterEmail = new Label { Text = "Email:", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2) };
            txtRegisterEmail = new TextBox { Font = new Font("Segoe UI", 10F), BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Anchor = AnchorStyles.None, Margin = new Padding(0, 0, 0, 10), TabIndex = 3 };
            var lblRegisterApiKey = new Label { Text = "Your Gemini API Key:", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2) };
            // The link is 9 pt against the label's 10 pt. Its top margin of 12, against the
            // label's 10, moves it down slightly to sit level with the label text. Clicks go to
            // llblGetApiKey_LinkClicked.
            LinkLabel llblGetApiKey = new LinkLabel { Text = "(Get API Key)", Font = new Font("Segoe UI", 9F), AutoSize = true, LinkColor = ThemeStealthAccent, ActiveLinkColor = Color.LightBlue, VisitedLinkColor = ThemeStealthAccent, Margin = new Padding(5, 12, 0, 0) };
            llblGetApiKey.LinkClicked += llblGetApiKey_LinkClicked;
            // A left-to-right inner flow keeps the label and link on one line, so together they
            // take a single slot in the top-down field list.
            FlowLayoutPanel pnlApiKeyLabelContainer = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, Margin = new Padding(0) };
            pnlApiKeyLabelContainer.Controls.Add(lblRegisterApiKey);
            pnlApiKeyLabelContainer.Controls.Add(llblGetApiKey);
            txtRegisterApiKey = new TextBox { Font = new Font("Segoe UI", 10F), BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Anchor = AnchorStyles.None, Margin = new Padding(0, 0, 0, 15), TabIndex = 4 };
            // The code label and box are created hidden. A FlowLayoutPanel leaves out invisible
            // controls when laying out, so no gap shows beneath the API key box until they are
            // made visible.
            lblRegisterOtp = new Label { Text = "Verification Code:", ForeColor = ThemeStealthText, Font = new Font("Segoe UI", 10F), AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 10, 0, 2), Visible = false };
            txtRegisterOtp = new TextBox { Font = new Font("Segoe UI", 10F), BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Size = new Size(250, 25), Anchor = AnchorStyles.None, Margin = new Padding(0, 0, 0, 10), TabIndex = 5, Visible = false };
            // Send OTP is visible and Verify && Register starts hidden, so the button stack first
            // shows only Send OTP and Back to Login.
            btnSendOtp = new Button { Text = "Send OTP", Font = new Font("Segoe UI", 10F, FontStyle.Bold), Size = new Size(120, 35), FlatStyle = FlatStyle.Flat, BackColor = ThemeStealthAccent, ForeColor = Color.White, Cursor = Cursors.Default, TabIndex = 6 };
            ApplyButtonTheme(btnSendOtp, true);
            // A single & in a WinForms button caption marks a keyboard mnemonic. Writing &&
            // displays one literal ampersand: "Verify & Register".
            btnRegister = new Button { Text = "Verify && Register", Font = new Font("Segoe UI", 10F, FontStyle.Bold), Size = new Size(150, 35), FlatStyle = FlatStyle.Flat, BackColor = ThemeStealthAccent, ForeColor = Color.White, Cursor = Cursors.Default, TabIndex = 7, Visible = false };
            ApplyButtonTheme(btnRegister, true);
            btnBackToLoginFromRegister = new Button { Text = "Back to Login", AutoSize = true, FlatStyle = FlatStyle.Flat, ForeColor = ThemeStealthAccent, Cursor = Cursors.Default, Margin = new Padding(0, 8, 0, 0), TabIndex = 8 };
            // With the border removed, this flat button draws only its accent-coloured text, so it
            // looks like a link under the main buttons.
            btnBackToLoginFromRegister.FlatAppearance.BorderSize = 0;
            // AutoSize is off and the height is fixed at 40, leaving room for about two lines of
            // centred status text. Its width comes from the Left|Right anchor set later.
            lblRegisterStatus = new Label { Text = "Please fill out all fields.", ForeColor = stealthInstructionForeColor, Font = new Font("Segoe UI", 9F), AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Margin = new Padding(0, 8, 0, 0), Height = 40 };

            // THIS IS THE CONTAINER FOR THE CONTROLS
            Panel registerControlsContainer = new Panel
            {
                MaximumSize = new Size(300, 0),
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Anchor = AnchorStyles.Top
            };

            // THIS IS THE FLOW LAYOUT CREATION
            FlowLayoutPanel flowLayoutPanel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Dock = DockStyle.Fill,
                WrapContents = false
            };

            // ADD EACH PANEL TO THE FLOWLAYOUTPANEL
            flowLayoutPanel.Controls.AddRange(new Control[] {
                lblRegisterUsername, txtRegisterUsername,
                lblRegisterPassword, txtRegisterPassword,
                lblRegisterConfirmPassword, txtRegisterConfirmPassword,
                lblRegisterEmail, txtRegisterEmail,
                pnlApiKeyLabelContainer, // THIS ADDS THE CONTAINER THAT HAS THE GETAPIKEY LABEL
                txtRegisterApiKey,
                lblRegisterOtp, txtRegisterOtp
            });

            // ADD FLOWLAYOUTPANEL TO THE CONTAINER
            registerControlsContainer.Controls.Add(flowLayoutPanel);

            // SCROLLABLE PANEL
            Panel scrollableArea = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = Color.Transparent
            };
            // The field container sits inside an AutoScroll panel, so the fields scroll vertically
            // when the window is too short. Its width is capped by MaximumSize at 300, and a
            // height of 0 there means no height limit.
            scrollableArea.Controls.Add(registerControlsContainer);
            // On each resize, the handler centres the container horizontally. For example, a
            // client width of 500 and a container width of 290 give Left = 105. Top is set to
            // AutoScrollPosition.Y, which is 0 or negative while scrolled, so the container keeps
            // its current scroll offset instead of jumping back to the top.
            scrollableArea.Resize += (s, e) =>
            {
                registerControlsContainer.Left = (scrollableArea.ClientSize.Width - registerControlsContainer.Width) / 2;
                registerControlsContainer.Top = scrollableArea.AutoScrollPosition.Y;
            };

            // MAIN TABLELAYOUT
            TableLayoutPanel mainLayout = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 4, // Title, content area, buttons, status
                BackColor = Color.Transparent
            };
            // Rows 0, 2 and 3 (title, buttons, status) size to their content. Row 1 takes all
            // remaining height, so only the scrollable field area shrinks when the window gets
            // smaller.
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            mainLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            // Buttons stack vertically. Anchor None centres the whole stack in its table cell.
            FlowLayoutPanel buttonLayout = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                AutoSize = true,
                Anchor = AnchorStyles.None,
                WrapContents = false
            };
            buttonLayout.Controls.Add(btnSendOtp);
            buttonLayout.Controls.Add(btnRegister);
            buttonLayout.Controls.Add(btnBackToLoginFromRegister);

            // The title is centred in row 0. The status label stretches across row 3, so its
            // MiddleCenter text is centred on the full panel width.
            lblRegisterTitle.Anchor = AnchorStyles.None;
            lblRegisterStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            // Every control goes in column 0 in row order 0 to 3, matching the four row styles
            // added above.
            mainLayout.Controls.Add(lblRegisterTitle, 0, 0);
            mainLayout.Controls.Add(scrollableArea, 0, 1);
            mainLayout.Controls.Add(buttonLayout, 0, 2);
            mainLayout.Controls.Add(lblRegisterStatus, 0, 3);

            panelRegister.Controls.Add(mainLayout);
            // The panel is added to the form's own Controls while hidden. It only appears when
            // Visible is set to true, and it then fills the client area above sibling controls
            // according to z-order.
            Controls.Add(panelRegister);
        }

        // ===========================================================
        // SECTION: Terms & Conditions Panel
        // ===========================================================
        private void InitializeTermsPanelControls()
        {
            // Same hidden, docked, padded shell as the registration panel, so either panel can
            // replace the other in the same area.
            panelTermsAndConditions = new Panel
            {
                Name = "panelTermsAndConditions",
                BackColor = ThemeStealthFormBackground,
                Padding = new Padding(20),
                Visible = false,
                Dock = DockStyle.Fill
            };
            // Title and button rows size to content. The middle row gets 100 percent, so the terms
            // text box takes all the remaining height.
            TableLayoutPanel termsLayout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3 };
            termsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            termsLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            termsLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Label lblTermsTitle = new Label { Text = "Terms and Conditions", Font = new Font("Segoe UI", 18, FontStyle.Bold), ForeColor = ThemeStealthAccent, AutoSize = true, Anchor = AnchorStyles.Top | AnchorStyles.Left, Margin = new Padding(0, 0, 0, 20) };
            // The box is read-only but can still be selected, and it shows a vertical scroll bar
            // for long text. DockStyle.Fill makes it fill its table cell.
            rtbTerms = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = ThemeStealthControlBackground, ForeColor = ThemeStealthText, BorderStyle = BorderStyle.FixedSingle, Font = new Font("Segoe UI", 10F), ScrollBars = RichTextBoxScrollBars.Vertical };
            // PopulateTermsBox runs after rtbTerms is assigned and before the panel is added to
            // the form.
            PopulateTermsBox();
            // Anchor None centres the fixed-size 140×35 button in the bottom row. The top margin
            // of 15 separates it from the text box.
            btnBackToLoginFromTerms = new Button { Text = "Back to Login", Font = new Font("Segoe UI", 10F, FontStyle.Bold), Size = new Size(140, 35), FlatStyle = FlatStyle.Flat, BackColor = ThemeStealthAccent, ForeColor = Color.White, Cursor = Cursors.Default, Anchor = AnchorStyles.None, Margin = new Padding(0, 15, 0, 0) };
            ApplyButtonTheme(btnBackToLoginFromTerms, true);
            termsLayout.Controls.Add(lblTermsTitle, 0, 0);
            termsLayout.Controls.Add(rtbTerms, 0, 1);
            termsLayout.Controls.Add(btnBackToLoginFromTerms, 0, 2);
            panelTermsAndConditions.Controls.Add(termsLayout);
            Controls.Add(panelTermsAndConditions);
        }
    }
}
