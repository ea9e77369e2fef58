// Stand-in: replaces the music portal and account servers (portal.example, accounts.example, ...) for
// local runs. The account answers (a plain stand-in on the accounts of data/accounts.json and those
// signed up since start), the trial check (always over) and DRM authentication (always refused).
using System.Xml.Linq;
using static Portal.Site;

namespace Portal
{
    public static class Accounts
    {
        /// <summary>
        /// The one answer shape, read by the program's ParseSigninResponse: SignInResponse with Status
        /// (success|error), ErrorCode, ErrorMessage, Message; for an account AuthId (the session id),
        /// Username, Email, FlagImageUrl, CountryDisplayName; then IsAvailable, IsInvitationRequired and
        /// RedirectUrl (when there is one).
        /// </summary>
        private static IResult Answer(bool ok, int code, string text, Account a = null, Session s = null, bool? available = null, bool? invitation = null, string redirect = null)
        {
            var country = a == null ? null : Data.CountryOf(a);
            return Xml(new XElement("SignInResponse", X("Status", ok ? "success" : "error"), X("ErrorCode", code),
                X("ErrorMessage", ok ? "" : text), ok ? X("Message", text) : null,
                a == null ? null : new[] { X("AuthId", s?.Id), X("Username", a.Name), X("Email", a.Email),
                    X("FlagImageUrl", Cdn("/images/flags/" + country.Code.ToLowerInvariant() + ".png")), X("CountryDisplayName", country.Name) },
                X("IsAvailable", available ?? country?.Available ?? true), X("IsInvitationRequired", invitation ?? InvitationRequired), X("RedirectUrl", redirect)));
        }

        private static Session Open(Req r, Account a, bool remember)
        {
            var s = Data.StartSession(a, remember, r["machineid"]);
            r.C.Response.Cookies.Append(SessionCookie, s.Id, new CookieOptions { HttpOnly = true, Path = "/" });
            return s;
        }

        /// <summary>
        /// SignInUserAction.do: action=processSignIn (username, password, isRemember), action=isSessionExist
        /// (the cookie, an authId, or the machineid of an earlier sign-in tells the session).
        /// </summary>
        public static IResult SignIn(Req r)
        {
            if (r.Is("isSessionExist"))
            {
                var session = SessionOf(r, false);
                var account = session == null ? null : Data.AccountByEmail(session.Email);
                Data.Record("session", r.C, r.F, account?.Email);
                return account == null ? Answer(false, 201, "No session is open" + (r["machineid"] == null ? "." : " for machine " + r["machineid"] + "."))
                    : Answer(true, 0, "Session open for " + account.Email + ".", account, session);
            }
            if (!r.Is("processSignIn")) return Answer(false, 400, "Unknown action " + r["action"] + " on " + r.Path + ".");
            string email = r.Any("username", "email"), password = r["password"];
            Data.Record("signin", r.C, r.F, email);
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password)) return Answer(false, 100, "Please enter your email and your password.");
            var a = Data.AccountByEmail(email);
            if (a == null) return Answer(false, 101, "No account is registered for " + email + ".");
            if (a.Password != password) return Answer(false, 102, "The password entered for " + a.Email + " is not correct.");
            if (!Data.CountryOf(a).Available) return Answer(false, 103, "The music service is not available in " + Data.CountryOf(a).Name + ".", available: false);
            return Answer(true, 0, "Signed in as " + a.Name + ".", a, Open(r, a, "true".Equals(r["isRemember"], StringComparison.OrdinalIgnoreCase)), redirect: r["returnUrl"]);
        }

        /// <summary>
        /// SignUpUserAction.do: action=processSignUp (username = email, password, email; optional name,
        /// country), action=processSignUpByInvitedCode (email, invitationCode).
        /// </summary>
        public static IResult SignUp(Req r)
        {
            string email = r.Any("email", "username");
            Data.Record("signup", r.C, r.F, email);
            if (email == null || !System.Text.RegularExpressions.Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) return Answer(false, 110, "Please enter a valid email address.");
            if (Data.AccountByEmail(email) != null) return Answer(false, 111, "An account is already registered for " + email + ".");
            if (r.Is("processSignUpByInvitedCode"))
                return Data.UseInvitation(r["invitationCode"], email) == null
                    ? Answer(false, 120, "The invitation code " + r["invitationCode"] + " is not valid for " + email + ".", invitation: true)
                    : Answer(true, 0, "Invitation code accepted for " + email + ": choose a password to finish signing up.", invitation: false);
            if (!r.Is("processSignUp")) return Answer(false, 400, "Unknown action " + r["action"] + " on " + r.Path + ".");
            string password = r["password"] ?? "";
            if (password.Length < 6) return Answer(false, 112, "The password must have at least 6 characters.");
            if ((InvitationRequired || Data.HasInvitation(email)) && !Data.IsInvited(email)) return Answer(false, 113, "An invitation code is needed to sign up with " + email + ".", invitation: true);
            var country = Data.Accounts.Countries.FirstOrDefault(k => k.Code.Equals(r["country"] ?? DefaultCountry, StringComparison.OrdinalIgnoreCase));
            if (country == null || !country.Available) return Answer(false, 114, "The music service is not available in " + (country?.Name ?? r["country"]) + ".", available: false);
            string name = r["name"] ?? email.Split('@')[0];
            var a = new Account(email, password, char.ToUpperInvariant(name[0]) + name[1..], country.Code);
            Data.AddAccount(a);
            return Answer(true, 0, "Welcome, " + a.Name + ": your account is ready.", a, Open(r, a, false), redirect: r["returnUrl"] ?? PortalUrl("/UserHome.do?ver=" + r.Ver));
        }

        /// <summary>
        /// forgotPasswordUserAction.do?action=processForgetPassword (email): the mail is recorded.
        /// </summary>
        public static IResult ForgotPassword(Req r)
        {
            var a = Data.AccountByEmail(r["email"]);
            if (a == null) return Answer(false, 130, string.IsNullOrEmpty(r["email"]) ? "Please enter your email address." : "No account is registered for " + r["email"] + ".");
            Data.Record("mail", r.C, new Dictionary<string, string> { ["to"] = a.Email, ["text"] = "Dear " + a.Name + ", your password is " + a.Password + "." }, a.Email);
            return Answer(true, 0, "An email with your password was sent to " + a.Email + ".");
        }

        /// <summary>
        /// logoutUserAction.do?action=logout (a page in the embedded browser): ends the session.
        /// </summary>
        public static IResult Logout(Req r)
        {
            var s = SessionOf(r, true);
            var a = s == null ? null : Data.AccountByEmail(s.Email);
            if (s != null) Data.EndSession(s);
            r.C.Response.Cookies.Delete(SessionCookie);
            return Pages.Html(r, "Signed out", a == null ? "<p>No session was open.</p>" : $"<p>{H(a.Name)} ({H(a.Email)}) is signed out.</p>");
        }

        /// <summary>
        /// trialPeriod.do (and any portal path naming "trial"): the trial is always over.
        /// </summary>
        public static IResult Trial(Req r)
        {
            string machine = r["machineid"] ?? "";
            return Xml(new XElement("TrialPeriodResponse", X("Status", "Finish"), X("ReminingDays", 0),
                X("TrialStarted", Data.FirstSeen(machine).ToString("yyyy-MM-dd")),
                X("Message", "The free trial " + (machine.Length > 0 ? "of machine " + machine + " " : "") + "is over: sign in or sign up to go on listening.")));
        }

        /// <summary>
        /// cert.example (DRM authentication, auth1/auth.php?appid=...): always refused, 403 with the reply
        /// 003's ResponseHelper reads (ErrorStatus 1, Message).
        /// </summary>
        public static IResult CertificateRefused(Req r)
        {
            Data.Record("refused", r.C, r.F);
            return Xml(new XElement("AuthServerResponse", X("ErrorStatus", 1),
                X("Message", "Authentication refused for appid " + (r["appid"] ?? "(none)") + (r["machineid"] == null ? "" : " on machine " + r["machineid"]) + ": this stand-in grants no licence."),
                X("SessionID", ""), X("Redirect", "")), 403);
        }
    }
}
