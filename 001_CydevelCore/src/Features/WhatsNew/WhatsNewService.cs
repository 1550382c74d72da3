using System;
using Cydevel.Core.Features.User;

namespace Cydevel.Core.Features.WhatsNew
{
    /// <summary>
    /// Keeps the shown flag in the signed-in user's settings, so each user of the account sees the
    /// screen once.
    /// </summary>
    internal sealed class WhatsNewService : IWhatsNewService
    {
        private readonly IUserService _userService;

        public WhatsNewService(IUserService userService)
        {
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        public bool NeedShowWhatsNew => !_userService.UserSettings.WhatsNew;

        /// <summary>
        /// Marks the screen as shown; the write is not awaited.
        /// </summary>
        public void SetWhatsNewFlag()
        {
            _userService.SetWhatsNew(true);
        }
    }
}
