/*
 * Drives the forgot-password view model of a started program against the test server's store. The
 * first test answers every confirmation dialog positively and expects the screen to close with
 * exactly the program's email recorded as a reset request. The second test feeds a blank, a
 * malformed and an unknown address, and expects one explaining message, no close and no recorded
 * request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydevel.Core.Features.Login;
using Cydevel.Core.Helpers.ViewModel;
using Cydevel.Core.Resources.Strings;
using CydevelServer;
using Xunit;

namespace Cydevel.Core.Tests.Login
{
    public class ForgotPasswordTests
    {
        [Fact]
        public async Task ForgotPasswordAsksTheServerForAResetAndCloses()
        {
            using (var program = SignedInProgram.Start())
            {
                var forgot = program.Application.Resolve<ForgotPasswordViewModel>();
                var closed = false;
                // Confirmation dialogs are answered at once with the positive button, so
                // SendCommand can finish without a user.
                forgot.ConfirmDialogRequest.Subscribe(a => forgot.ConfirmDialogRequestResult(a.Tag, ConfirmDialogButton.Positive));
                forgot.CloseRequest.Subscribe(_ => closed = true);
                forgot.CreateCommant(program.Tenant, program.Email);

                await forgot.SendCommand();

                Assert.True(closed);
                Assert.Equal(new[] { program.Email }, CydevelServerHost.Store(program.Server).PasswordResetRequests);
            }
        }

        [Theory]
        [InlineData("nobody@shop.example")]
        [InlineData("not-an-email")]
        [InlineData(" ")]
        public async Task ForgotPasswordShowsWhyNoResetWasSent(string email)
        {
            using (var program = SignedInProgram.Start())
            {
                var forgot = program.Application.Resolve<ForgotPasswordViewModel>();
                var shown = new List<string>();
                var closed = false;
                forgot.ConfirmDialogRequest.Subscribe(a =>
                {
                    shown.Add(a.Message);
                    forgot.ConfirmDialogRequestResult(a.Tag, ConfirmDialogButton.Positive);
                });
                forgot.CloseRequest.Subscribe(_ => closed = true);
                forgot.CreateCommant(program.Tenant, email);

                await forgot.SendCommand();

                var expected = email == " " ? CommonResources.common_fill_all_fields
                    : email.Contains("@") ? ApiResponseResources.user_does_not_exists
                    : CommonResources.wrong_email_format;
                Assert.Equal(new[] { expected }, shown);
                Assert.False(closed);
                Assert.Empty(CydevelServerHost.Store(program.Server).PasswordResetRequests);
            }
        }
    }
}
