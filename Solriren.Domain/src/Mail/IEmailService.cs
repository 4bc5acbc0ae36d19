/*
 * Contract for asynchronously sending a single Email message.
 */
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using MimeKit;


using MailKit.Net.Smtp;

namespace Solriren.Domain.Mail
{
    public interface IEmailService
    {
        Task SendEmailAsync(Email email);
    }
}
