// Stand-in for the real mail server, for the example and the tests only. A small SMTP server on the
// SmtpServer package: it listens on localhost at the port it is given, offers STARTTLS with a
// self-signed certificate made at start, requires AUTH and refuses every login but the one it was
// started with, and saves each accepted message, whole, as an .eml file in the folder it is given.
using System;
using System.Buffers;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.ComponentModel;
using SmtpServer.Mail;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace ServidorSmtp
{
    public static class Servidor
    {
        // uso: ServidorSmtp [porta] [usuario] [senha] [pasta]; os padrões são os do banco (db/logViaEmail.sql)
        public static Task Main(string[] args)
        {
            int Porta = args.Length > 0 ? int.Parse(args[0]) : 2525;
            Task servidor = Iniciar(Porta, args.ElementAtOrDefault(1) ?? "logviaemail", args.ElementAtOrDefault(2) ?? "senha", args.ElementAtOrDefault(3) ?? "recebidos", CancellationToken.None);
            Console.WriteLine("Servidor SMTP substituto em localhost:" + Porta);
            return servidor;
        }

        public static Task Iniciar(int Porta, string Usuario, string Senha, string Pasta, CancellationToken Cancelamento)
        {
            Directory.CreateDirectory(Pasta);

            using RSA chave = RSA.Create(2048);
            CertificateRequest pedido = new CertificateRequest("CN=localhost", chave, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            X509Certificate2 certificado = pedido.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

            ISmtpServerOptions opcoes = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, Porta)).AuthenticationRequired().Certificate(certificado))
                .Build();

            ServiceProvider servicos = new ServiceProvider();
            servicos.Add(new Autenticador(Usuario, Senha));
            servicos.Add(new CaixaPostal(Pasta));

            return new SmtpServer.SmtpServer(opcoes, servicos).StartAsync(Cancelamento);
        }

        private class Autenticador(string Usuario, string Senha) : IUserAuthenticator
        {
            public Task<bool> AuthenticateAsync(ISessionContext context, string user, string password, CancellationToken cancellationToken)
            {
                return Task.FromResult(user == Usuario && password == Senha);
            }
        }

        private class CaixaPostal(string Pasta) : IMessageStore
        {
            public async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                string Arquivo = Path.Combine(Pasta, DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".eml");
                await File.WriteAllBytesAsync(Arquivo, buffer.ToArray(), cancellationToken);
                Console.WriteLine(transaction.From.AsAddress() + " -> " + string.Join(", ", transaction.To.Select(t => t.AsAddress())) + ": " + Arquivo);
                return SmtpResponse.Ok;
            }
        }
    }
}
