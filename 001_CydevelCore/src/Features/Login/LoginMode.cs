using System;
using Cydevel.Core.Database.ApplicationDatabase.Entities;

namespace Cydevel.Core.Features.Login
{
    /// <summary>
    /// Why the login screen opens. AsDialog opens it over the current windows; otherwise it
    /// replaces them. ShouldStartLogin lets the screen sign in at once when it can, without input.
    /// </summary>
    public abstract class LoginMode
    {
        protected LoginMode(bool asDialog, bool shouldStartLogin)
        {
            AsDialog = asDialog;
            ShouldStartLogin = shouldStartLogin;
        }

        public bool AsDialog { get; }

        public bool ShouldStartLogin { get; }

        /// <summary>
        /// Opening the screen to sign in.
        /// </summary>
        public abstract class Login : LoginMode
        {
            protected Login(bool asDialog, bool shouldStartLogin) : base(asDialog, shouldStartLogin)
            {
            }

            /// <summary>
            /// Application start: the screen replaces every window and, when ShouldStartLogin is
            /// set, goes straight to the current account if it is still signed in.
            /// </summary>
            public sealed class Start : Login
            {
                public Start(bool shouldStartLogin) : base(false, shouldStartLogin)
                {
                }
            }

            /// <summary>
            /// Sign in to one stored account; the screen is filled with its tenant and login.
            /// </summary>
            public sealed class LoginTo : Login
            {
                public LoginTo(bool shouldStartLogin, Account to) : base(true, shouldStartLogin)
                {
                    To = to ?? throw new ArgumentNullException(nameof(to));
                }

                public Account To { get; }
            }

            /// <summary>
            /// Add another user of the same tenant; the screen is filled with the tenant.
            /// </summary>
            public sealed class FastUserAdding : Login
            {
                public FastUserAdding(bool shouldStartLogin, Database.ApplicationDatabase.Entities.Tenant tenant) : base(true, shouldStartLogin)
                {
                    Tenant = tenant ?? throw new ArgumentNullException(nameof(tenant));
                }

                public Database.ApplicationDatabase.Entities.Tenant Tenant { get; }
            }
        }

        /// <summary>
        /// Opening the screen because LogoutFromAccount signs out.
        /// </summary>
        public abstract class Logout : LoginMode
        {
            protected Logout(bool asDialog, bool shouldStartLogin, Account logoutFromAccount) : base(asDialog, shouldStartLogin)
            {
                LogoutFromAccount = logoutFromAccount ?? throw new ArgumentNullException(nameof(logoutFromAccount));
            }

            public Account LogoutFromAccount { get; }

            /// <summary>
            /// The account is signed out by the login screen, which shows Message when there is one.
            /// </summary>
            public sealed class Force : Logout
            {
                public Force(bool asDialog, Account logoutFromAccount, string message) : base(asDialog, false, logoutFromAccount)
                {
                    Message = message;
                }

                public string Message { get; }
            }

            /// <summary>
            /// Sign out and go on with another signed-in account when there is one.
            /// </summary>
            public sealed class SwitchToAnotherUserIfPossible : Logout
            {
                public SwitchToAnotherUserIfPossible(bool shouldStartLogin, Account logoutFromAccount) : base(false, shouldStartLogin, logoutFromAccount)
                {
                }
            }
        }
    }
}
