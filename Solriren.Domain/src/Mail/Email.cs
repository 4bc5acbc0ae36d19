/*
 * Plain mutable holder for an email's sender, recipients, subject, template name and an untyped
 * model object.
 */
namespace Solriren.Domain.Mail;

public class Email
{
    public string From { get; set; }
    public string To { get; set; }
    public string Cc { get; set; }
    public string Bcc { get; set; }
    public string Subject { get; set; }
    public string Template { get; set; }
    public object Model { get; set; }
}
