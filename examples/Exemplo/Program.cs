/*
 * Provokes a real parse failure and mails the caught exception to two recipients as an error log,
 * then sends a reply email with a small CSV attached as bytes.
 */
using System;
using System.Net;
using System.Text;
using logViaEmail;

// O servidor SMTP substituto (stubs/ServidorSmtp) usa um certificado autoassinado: o exemplo confia nele.
#pragma warning disable SYSLIB0014
ServicePointManager.ServerCertificateValidationCallback = (remetente, certificado, cadeia, erros) => true;
#pragma warning restore SYSLIB0014

try
{
    // The text is not a number, so this always throws FormatException and gives the catch a real
    // exception.
    int.Parse("não é um número");
}
catch (Exception ex)
{
    EnviaLog.EnviaLogErro("suporte@mail.example; equipe@mail.example", "Exemplo", "Main", ex);
    Console.WriteLine("Log de erro enviado.");
}

EnviaLog.EnviaEmailResposta("suporte@mail.example", "Exemplo", "Main", "Segue a planilha de pedidos.", Encoding.UTF8.GetBytes("pedido;quantidade\n1;10\n"));
Console.WriteLine("Resposta enviada.");
