/*
 * Builds and sends notification emails over SMTP. Each public send method reads the sender
 * address, SMTP host, port and credentials through GetParametroValue. It then loads a body and
 * subject from a TemplateEmail row chosen by a configured template code, fills in the
 * placeholders, optionally attaches bytes or XML, and sends synchronously. GetParametroValue
 * returns an empty string for a missing key, so a missing port or sender later fails inside
 * int.Parse or MailAddress. All state is local to each call, and any failure reaches the caller as
 * a plain Exception carrying only the original message.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using JALLENIX.DATAENTITIES;
using JALLENIX.DATAENTITIES.Entidades;


namespace logViaEmail
{
    /// <summary>
    /// Stateless static helper. Callers pick an overload by whether they hold an Exception or a
    /// text message, and by whether they have something to attach.
    /// </summary>
    public static class EnviaLog
    {
        /// <summary>
        /// Sends an error report for an Exception, using the template whose id comes from the
        /// CodigoTemplateEmailErro parameter. Both the message and the stack trace of the exception
        /// go into the body.
        /// </summary>
        public static void EnviaLogErro(string Emails, string Aplicacao, string Metodo, Exception MensagemErro)
        {
            try
            {
                MailMessage mail = new MailMessage();
                string CaixaEmail = GetParametroValue("emailFROM");
                string HostSMTP = GetParametroValue("SMTP");
                string Porta = GetParametroValue("SMTPorta");
                string Body = string.Empty;
                string Subject = string.Empty;

                // Commas are turned into semicolons so either separator works: "a@x, b@y" becomes
                // ["a@x", " b@y"]. Trim applies only to the whole string, not to each entry, and a
                // trailing separator yields an empty last entry.
                string[] Email = Emails.Trim().Replace(",", ";").Split(';');
                for (int i = 0; i < Email.Count(); i++)
                {
                    // MailAddressCollection.Add rejects an empty string with ArgumentException.
                    // One empty entry, for example from "a@x;", therefore stops the whole send
                    // before any template or SMTP work.
                    mail.To.Add(Email[i]);
                }

                TemplateEmail template = new TemplateEmail();
                // The parameter is looked up twice, once to test it and once to parse it. A
                // missing or empty value gives id 0. A non-numeric value makes int.Parse throw
                // FormatException, which the catch below rewraps.
                template.templateEmailId = !string.IsNullOrEmpty(GetParametroValue("CodigoTemplateEmailErro")) ? int.Parse(GetParametroValue("CodigoTemplateEmailErro")) : 0;
                DataTable dtTemplate = template.Listar();


                string CampoVar = string.Empty;

                string CampoVar1 = string.Empty;

                // With no table or no rows, Body and Subject stay empty, so the mail goes out with
                // an empty body and the fallback subject. Only the first row is read, even if
                // several come back.
                if (dtTemplate != null)
                {
                    if (dtTemplate.Rows.Count > 0)
                    {
                        // Column values go through ToString, so a DBNull column becomes an empty
                        // string rather than an exception. A column name absent from the table
                        // makes the DataRow indexer throw ArgumentException.
                        Body = dtTemplate.Rows[0]["templateEmailBody"].ToString();
                        Subject = dtTemplate.Rows[0]["templateEmailSubject"].ToString();
                        CampoVar = dtTemplate.Rows[0]["templateEmailBlocoVar"].ToString();
                        CampoVar1 = dtTemplate.Rows[0]["templateEmailBlocoVar1"].ToString();
                    }
                }

                // Placeholders are replaced in this fixed order, so text inserted earlier is
                // scanned by later replacements. For example, an Aplicacao value containing
                // "@Metodo" would itself be replaced by Metodo. A null argument is accepted by
                // string.Replace and simply removes the placeholder.
                Body = Body.Replace("@Aplicacao", Aplicacao);
                Body = Body.Replace("@Metodo", Metodo);
                // Message and StackTrace are joined with " - ", and a null exception throws
                // NullReferenceException here. StackTrace is null for an exception that was never
                // thrown, and concatenation treats it as empty.
                Body = Body.Replace("@MensasgemErro", MensagemErro.Message + " - " + MensagemErro.StackTrace);


                // CaixaEmail comes from the emailFROM parameter. If that key is missing it is an
                // empty string, and the MailAddress constructor throws.
                mail.From = new MailAddress(CaixaEmail, "Valdazo");
                // An empty template subject, including the no-row case, falls back to the fixed
                // error subject.
                mail.Subject = (!string.IsNullOrEmpty(Subject) ? Subject : "Erro na aplicação ");
                mail.Body = Body;
               
                // The body is sent as HTML, so plain line breaks in inserted text, such as those
                // between stack frames, render as ordinary spaces.
                mail.IsBodyHtml = true;

                // The port text comes from the SMTPorta parameter. An empty or non-numeric value
                // throws FormatException here.
                SmtpClient smtp = new SmtpClient(HostSMTP, int.Parse(Porta));

                // TLS is switched on for the connection, so the server named by the SMTP parameter
                // must support it on that port.
                smtp.EnableSsl = true;
                // Both credential parts are read from two more parameters at send time. Missing
                // keys yield empty strings rather than an error at this point.
                smtp.Credentials = new NetworkCredential(GetParametroValue("SMTPUsuario"), GetParametroValue("SMTPSenha"));

                // Send is synchronous and blocks the caller until the server accepts or rejects
                // the message.
                smtp.Send(mail);



            }
            catch (Exception ex)
            {
                // Only the message survives: the new Exception has no InnerException and starts a
                // new stack trace. Callers therefore cannot catch SmtpException or FormatException
                // by type.
                throw new Exception(ex.Message);
            }
        }

        public static void EnviaLogErro(string Emails, string Aplicacao, string Metodo, string MensagemErro)
        {
            try
            {
                MailMessage mail = new MailMessage();
                string CaixaEmail = GetParametroValue("emailFROM");
                string HostSMTP = GetParametroValue("SMTP");
                string Porta = GetParametroValue("SMTPorta");
                string Body = string.Empty;
                string Subject = string.Empty;

                string[] Email = Emails.Trim().Replace(",", ";").Split(';');
                for (int i = 0; i < Email.Count(); i++)
                {
                    mail.To.Add(Email[i]);
                }

                TemplateEmail template = new TemplateEmail();
                template.templateEmailId = !string.IsNullOrEmpty(GetParametroValue("CodigoTemplateEmailErro")) ? int.Parse(GetParametroValue("CodigoTemplateEmailErro")) : 0;
                DataTable dtTemplate = template.Listar();


                string CampoVar = string.Empty;

                string CampoVar1 = string.Empty;

                if (dtTemplate != null)
                {
                    if (dtTemplate.Rows.Count > 0)
                    {
                        Body = dtTemplate.Rows[0]["templateEmailBody"].ToString();
                        Subject = dtTemplate.Rows[0]["templateEmailSubject"].ToString();
                        CampoVar = dtTemplate.Rows[0]["templateEmailBlocoVar"].ToString();
                        CampoVar1 = dtTemplate.Rows[0]["templateEmailBlocoVar1"].ToString();
                    }
                }

                Body = Body.Replace("@Aplicacao", Aplicacao);
                Body = Body.Replace("@Metodo", Metodo);
                // A null MensagemErro removes the placeholder instead of failing.
                Body = Body.Replace("@MensasgemErro", MensagemErro);


                mail.From = new MailAddress(CaixaEmail, "Valdazo");
                mail.Subject = (!string.IsNullOrEmpty(Subject) ? Subject : "Erro na aplicação ");
                mail.Body = Body;

                mail.IsBodyHtml = true;

                SmtpClient smtp = new SmtpClient(HostSMTP, int.Parse(Porta));

                smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(GetParametroValue("SMTPUsuario"), GetParametroValue("SMTPSenha"));

                smtp.Send(mail);



            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Exception overload that also attaches ByteArray as a file.
        /// </summary>
        public static void EnviaLogErro(string Emails, string Aplicacao, string Metodo, Exception MensagemErro, byte[] ByteArray)
        {
            try
            {
                MailMessage mail = new MailMessage();
                string CaixaEmail = GetParametroValue("emailFROM");
                string HostSMTP = GetParametroValue("SMTP");
                string Porta = GetParametroValue("SMTPorta");
                string Body = string.Empty;
                string Subject = string.Empty;

                string[] Email = Emails.Trim().Replace(",", ";").Split(';');
                for (int i = 0; i < Email.Count(); i++)
                {
                    mail.To.Add(Email[i]);
                }

                TemplateEmail template = new TemplateEmail();
                template.templateEmailId = !string.IsNullOrEmpty(GetParametroValue("CodigoTemplateEmailErro")) ? int.Parse(GetParametroValue("CodigoTemplateEmailErro")) : 0;
                DataTable dtTemplate = template.Listar();


                string CampoVar = string.Empty;

                string CampoVar1 = string.Empty;

                if (dtTemplate != null)
                {
                    if (dtTemplate.Rows.Count > 0)
                    {
                        Body = dtTemplate.Rows[0]["templateEmailBody"].ToString();
                        Subject = dtTemplate.Rows[0]["templateEmailSubject"].ToString();
                        CampoVar = dtTemplate.Rows[0]["templateEmailBlocoVar"].ToString();
                        CampoVar1 = dtTemplate.Rows[0]["templateEmailBlocoVar1"].ToString();
                    }
                }


                // A null ByteArray throws ArgumentNullException here. An empty array still
                // produces a zero-length attachment.
                Stream stream = new MemoryStream(ByteArray);

                // The attachment is always labelled ArquivoErro.txt, whatever the bytes contain.
                Attachment attachment = new Attachment(stream, "ArquivoErro.txt");

                if (attachment != null)
                {
                    mail.Attachments.Add(attachment);
                }

                Body = Body.Replace("@Aplicacao", Aplicacao);
                Body = Body.Replace("@Metodo", Metodo);
                // The body text is filled after the attachment is added; the two steps do not
                // depend on each other.
                Body = Body.Replace("@MensasgemErro", MensagemErro.Message + " - " + MensagemErro.StackTrace);


                mail.From = new MailAddress(CaixaEmail, "Valdazo");
                mail.Subject = (!string.IsNullOrEmpty(Subject) ? Subject : "Erro na aplicação ");
                mail.Body = Body;

                mail.IsBodyHtml = true;

                SmtpClient smtp = new SmtpClient(HostSMTP, int.Parse(Porta));

                smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(GetParametroValue("SMTPUsuario"), GetParametroValue("SMTPSenha"));

                smtp.Send(mail);



            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Text-message counterpart of the ByteArray overload above: same attachment handling, with
        /// MensagemErro inserted as given.
        /// </summary>
        public static void EnviaLogErro(string Emails, string Aplicacao, string Metodo, string MensagemErro, byte[] ByteArray)
        {
            try
            {
                MailMessage mail = new MailMessage();
                string CaixaEmail = GetParametroValue("emailFROM");
                string HostSMTP = GetParametroValue("SMTP");
                string Porta = GetParametroValue("SMTPorta");
                string Body = string.Empty;
                string Subject = string.Empty;

                string[] Email = Emails.Trim().Replace(",", ";").Split(';');
                for (int i = 0; i < Email.Count(); i++)
                {
                    mail.To.Add(Email[i]);
                }

                TemplateEmail template = new TemplateEmail();
                template.templateEmailId = !string.IsNullOrEmpty(GetParametroValue("CodigoTemplateEmailErro")) ? int.Parse(GetParametroValue("CodigoTemplateEmailErro")) : 0;
                DataTable dtTemplate = template.Listar();


                string CampoVar = string.Empty;

                string CampoVar1 = string.Empty;

                if (dtTemplate != null)
                {
                    if (dtTemplate.Rows.Count > 0)
                    {
                        Body = dtTemplate.Rows[0]["templateEmailBody"].ToString();
                        Subject = dtTemplate.Rows[0]["templateEmailSubject"].ToString();
                        CampoVar = dtTemplate.Rows[0]["templateEmailBlocoVar"].ToString();
                        CampoVar1 = dtTemplate.Rows[0]["templateEmailBlocoVar1"].ToString();
                    }
                }


                Stream stream = new MemoryStream(ByteArray);

                Attachment attachment = new Attachment(stream, "ArquivoErro.txt");

                if (attachment != null)
                {
                    mail.Attachments.Add(attachment);
                }

                Body = Body.Replace("@Aplicacao", Aplicacao);
                Body = Body.Replace("@Metodo", Metodo);
                Body = Body.Replace("@MensasgemErro", MensagemErro);


                mail.From = new MailAddress(CaixaEmail, "Valdazo");
                mail.Subject = (!string.IsNullOrEmpty(Subject) ? Subject : "Erro na aplicação ");
                mail.Body = Body;

                mail.IsBodyHtml = true;

                SmtpClient smtp = new SmtpClient(HostSMTP, int.Parse(Porta));

                smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(GetParametroValue("SMTPUsuario"), GetParametroValue("SMTPSenha"));

                smtp.Send(mail);



            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static void EnviaEmailResposta(string Emails, string Aplicacao, string Metodo, string Mensagem)
        {
            try
            {
                MailMessage mail = new MailMessage();
                string CaixaEmail = GetParametroValue("emailFROM");
                string HostSMTP = GetParametroValue("SMTP");
                string Porta = GetParametroValue("SMTPorta");
                string Body = string.Empty;
                string Subject = string.Empty;

                string[] Email = Emails.Trim().Replace(",", ";").Split(';');
                for (int i = 0; i < Email.Count(); i++)
                {
                    mail.To.Add(Email[i]);
                }

                TemplateEmail template = new TemplateEmail();
                // As with the error template, a missing code gives id 0 and a non-numeric one
                // throws FormatException.
                template.templateEmailId = !string.IsNullOrEmpty(GetParametroValue("CodigoTemplateEmailResposta")) ? int.Parse(GetParametroValue("CodigoTemplateEmailResposta")) : 0;
                DataTable dtTemplate = template.Listar();


                string CampoVar = string.Empty;

                string CampoVar1 = string.Empty;

                if (dtTemplate != null)
                {
                    if (dtTemplate.Rows.Count > 0)
                    {
                        Body = dtTemplate.Rows[0]["templateEmailBody"].ToString();
                        Subject = dtTemplate.Rows[0]["templateEmailSubject"].ToString();
                        CampoVar = dtTemplate.Rows[0]["templateEmailBlocoVar"].ToString();
                        CampoVar1 = dtTemplate.Rows[0]["templateEmailBlocoVar1"].ToString();
                    }
                }

                Body = Body.Replace("@Aplicacao", Aplicacao);
                Body = Body.Replace("@Metodo", Metodo);
                Body = Body.Replace("@MensasgemErro", Mensagem);


                mail.From = new MailAddress(CaixaEmail, "Valdazo");
                // The fallback subject here is the generic one rather than the error subject.
                mail.Subject = (!string.IsNullOrEmpty(Subject) ? Subject : "Aplicação ");
                mail.Body = Body;

                mail.IsBodyHtml = true;

                SmtpClient smtp = new SmtpClient(HostSMTP, int.Parse(Porta));

                smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(GetParametroValue("SMTPUsuario"), GetParametroValue("SMTPSenha"));

                smtp.Send(mail);



            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Reply with an attachment labelled Pedidos.xlsx. The bytes are attached as given, and the
        /// name only labels them.
        /// </summary>
        public static void EnviaEmailResposta(string Emails, string Aplicacao, string Metodo, string Mensagem, byte[] ByteArray)
        {
            try
            {
                MailMessage mail = new MailMessage();
                string CaixaEmail = GetParametroValue("emailFROM");
                string HostSMTP = GetParametroValue("SMTP");
                string Porta = GetParametroValue("SMTPorta");
                string Body = string.Empty;
                string Subject = string.Empty;

                string[] Email = Emails.Trim().Replace(",", ";").Split(';');
                for (int i = 0; i < Email.Count(); i++)
                {
                    mail.To.Add(Email[i]);
                }

                TemplateEmail template = new TemplateEmail();
                template.templateEmailId = !string.IsNullOrEmpty(GetParametroValue("CodigoTemplateEmailResposta")) ? int.Parse(GetParametroValue("CodigoTemplateEmailResposta")) : 0;
                DataTable dtTemplate = template.Listar();


                string CampoVar = string.Empty;

                string CampoVar1 = string.Empty;

                if (dtTemplate != null)
                {
                    if (dtTemplate.Rows.Count > 0)
                    {
                        Body = dtTemplate.Rows[0]["templateEmailBody"].ToString();
                        Subject = dtTemplate.Rows[0]["templateEmailSubject"].ToString();
                        CampoVar = dtTemplate.Rows[0]["templateEmailBlocoVar"].ToString();
                        CampoVar1 = dtTemplate.Rows[0]["templateEmailBlocoVar1"].ToString();
                    }
                }

                Body = Body.Replace("@Aplicacao", Aplicacao);
                Body = Body.Replace("@Metodo", Metodo);
                Body = Body.Replace("@MensasgemErro", Mensagem);

                // A null ByteArray throws ArgumentNullException before any mail is sent.
                Stream stream = new MemoryStream(ByteArray);

                Attachment attachment = new Attachment(stream, "Pedidos.xlsx");

                mail.From = new MailAddress(CaixaEmail, "Valdazo");
                mail.Subject = (!string.IsNullOrEmpty(Subject) ? Subject : "Aplicação ");
                mail.Body = Body;

                mail.IsBodyHtml = true;

                mail.Attachments.Add(attachment);

                SmtpClient smtp = new SmtpClient(HostSMTP, int.Parse(Porta));

                smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(GetParametroValue("SMTPUsuario"), GetParametroValue("SMTPSenha"));

                smtp.Send(mail);



            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Exception overload that attaches an XML text as ERRO.xml and always adds one fixed extra
        /// recipient to the list.
        /// </summary>
        public static void EnviaLogErro(string Emails, string Aplicacao, string Metodo, Exception MensagemErro, string xml)
        {
            try
            {
                MailMessage mail = new MailMessage();
                string CaixaEmail = GetParametroValue("emailFROM");
                string HostSMTP = GetParametroValue("SMTP");
                string Porta = GetParametroValue("SMTPorta");
                string Body = string.Empty;
                string Subject = string.Empty;
                // The fixed recipient is appended before splitting. An empty Emails therefore
                // becomes a string starting with ";", whose leading empty entry makes To.Add
                // throw. An Emails already ending in a separator gives an empty middle entry with
                // the same result.
                Emails += ";log.monitor@mail.example";
                string[] Email = Emails.Trim().Replace(",", ";").Split(';');
                for (int i = 0; i < Email.Count(); i++)
                {
                    mail.To.Add(Email[i]);
                }

                // Encoding.ASCII replaces each non-ASCII character with '?', so "ação" becomes
                // "a??o" in the attached XML. A null xml throws ArgumentNullException.
                var byteArray = Encoding.ASCII.GetBytes(xml);
                MemoryStream stream = new MemoryStream(byteArray);

                // Content type
                ContentType contentType = new ContentType("application/soap+xml");

                // Create attachment
                Attachment at = new Attachment(stream, contentType);

                // Set the filename
                at.ContentDisposition.FileName = "ERRO.xml";


                // Template loading happens after the attachment is built, so a failure while
                // encoding xml stops the method before any template lookup.
                TemplateEmail template = new TemplateEmail();
                template.templateEmailId = !string.IsNullOrEmpty(GetParametroValue("CodigoTemplateEmailErro")) ? int.Parse(GetParametroValue("CodigoTemplateEmailErro")) : 0;
                DataTable dtTemplate = template.Listar();


                string CampoVar = string.Empty;

                string CampoVar1 = string.Empty;

                if (dtTemplate != null)
                {
                    if (dtTemplate.Rows.Count > 0)
                    {
                        Body = dtTemplate.Rows[0]["templateEmailBody"].ToString();
                        Subject = dtTemplate.Rows[0]["templateEmailSubject"].ToString();
                        CampoVar = dtTemplate.Rows[0]["templateEmailBlocoVar"].ToString();
                        CampoVar1 = dtTemplate.Rows[0]["templateEmailBlocoVar1"].ToString();
                    }
                }

                Body = Body.Replace("@Aplicacao", Aplicacao);
                Body = Body.Replace("@Metodo", Metodo);
                Body = Body.Replace("@MensasgemErro", MensagemErro.Message + " - " + MensagemErro.StackTrace);


                mail.From = new MailAddress(CaixaEmail, "Valdazo");
                mail.Subject = (!string.IsNullOrEmpty(Subject) ? Subject : "Erro na aplicação ");
                mail.Body = Body;

                mail.IsBodyHtml = true;

                // The XML attachment carries the content type set above and the filename from its
                // ContentDisposition.
                mail.Attachments.Add(at);

                SmtpClient smtp = new SmtpClient(HostSMTP, int.Parse(Porta));

                smtp.EnableSsl = true;
                smtp.Credentials = new NetworkCredential(GetParametroValue("SMTPUsuario"), GetParametroValue("SMTPSenha"));

                smtp.Send(mail);



            }
            catch (Exception ex)
            {
                // Same rewrapping as the other send methods, so the original exception type is
                // lost here too.
                throw new Exception(ex.Message);
            }

        }

        /// <summary>
        /// Returns parametroValue from the first row ListarFiltro gives for Key, or an empty string
        /// when nothing matches. Callers rely on that empty result to pick defaults, as with the
        /// template id.
        /// </summary>
        public static string GetParametroValue(string Key)
        {
            string Retorna = string.Empty;

            try
            {

                // A new ParametrosConfig is made per lookup, so each send performs six or seven
                // separate lookups with nothing cached between them.
                ParametrosConfig parametrosConfig = new ParametrosConfig();

                parametrosConfig.parametroKey = Key;

                DataTable dataTable = parametrosConfig.ListarFiltro();

                if (dataTable != null)
                {
                    if (dataTable.Rows.Count > 0)
                    {
                        // ToString turns a DBNull value into an empty string, the same result as a
                        // missing key.
                        Retorna = dataTable.Rows[0]["parametroValue"].ToString();
                    }
                }
            }
            catch (Exception)
            {

                // The bare throw keeps the original exception and stack trace. The send methods
                // then wrap it again in their own catch, since every lookup runs inside their try.
                throw;
            }

            return Retorna;
        }
    }
}
