/*
 * Validates an endpoint being edited with FluentValidation. The port is always checked: it must be
 * non-zero and within 1024 to 65535. The address is checked only for endpoints that are not
 * localhost, and must be a dotted IPv4 address or a dotted host name.
 */
using System.Net;
using System.Text.RegularExpressions;
using FluentValidation;
using VBECS.ClientDomain.ViewModels;
using Resources = renrelio.vbecs.UI.Resources.Resources;


namespace VBECS.ClientDomain.Validators
{
    internal class UpdateEndPointViewModelValidator : AbstractValidator<UpdateEndPointViewModel>
    {
        public const int MinValidPortnumber = 1024;
        public const int MaxValidPortnumber = 65535;

        public UpdateEndPointViewModelValidator()
        {
            var validPortNumberErr     = string.Format(Resources.Messages.PortNumberErrorMessage, MinValidPortnumber, MaxValidPortnumber);
            var ipAddressAndDomainErr = Resources.Messages.IPAndDomainAddressErrorMessage;


            // NotEmpty rejects the default 0 first, and StopOnFirstFailure then skips the range
            // check, so only one message shows. For example, 80 fails the range and 8080 passes.
            RuleFor(x => x.PortNumber).Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty().WithMessage(validPortNumberErr)
                .InclusiveBetween(MinValidPortnumber, MaxValidPortnumber).WithMessage(validPortNumberErr);
            // Because the cascade stops at the first failure, the Must check never receives an
            // empty or null address.
            RuleFor(x => x.Address).Cascade(CascadeMode.StopOnFirstFailure)
                .NotEmpty().WithMessage(ipAddressAndDomainErr)
                .Must(is_valid_ip_address_or_host).WithMessage(ipAddressAndDomainErr)
                .When(x => x.IsNotLocalHost);

        }

        /// <summary>
        /// An address accepted by the IP check short-circuits the host-name pattern.
        /// </summary>
        private static bool is_valid_ip_address_or_host(string address)
        {
            if (is_valid_ip_address(address)) return true;
            var rg = new Regex(@"(?=^.{1,254}$)(^(?:(?!\d+\.|-)[a-zA-Z0-9_\-]{1,63}(?<!-)\.)+(?:[a-zA-Z]{2,})$)");
            return rg.IsMatch(address);
        }

        private static bool is_valid_ip_address(string address)
        {
            var isIp = IPAddress.TryParse(address, out var ipAddress);
            if (!isIp) return false;
            var rg = new Regex(@"\b(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
            return rg.IsMatch(address);
        }
    }
}
