/*
 * Integration tests for EnviaLog that send real mail through a local SMTP server, started once on
 * the port and credentials read from ParametrosConfig. Each test then reads the delivered .eml
 * files back with MimeKit and checks recipients, sender, subject, HTML body and attachments. The
 * folder is emptied before every test, so each test sees only its own messages. Parallel runs are
 * disabled because the tests share that folder and some of them rewrite database rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using JALLENIX.DATAENTITIES;
using MimeKit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace logViaEmail.Tests
{
    // Os testes usam o PostgreSQL de db/setup.sh e iniciam o servidor SMTP substituto com os parâmetros do banco.
    public class EnviaLogTestes
    {
        /// <summary>
        /// Shared folder where the server writes each accepted message; the tests clear it and read
        /// from it.
        /// </summary>
        private static readonly string Pasta = Path.Combine(Path.GetTempPath(), "logViaEmail-testes");

        /// <summary>
        /// Runs once before the first test. It accepts any TLS certificate so the server's
        /// self-signed one passes, then starts the server without awaiting it, so it keeps
        /// listening for every later test.
        /// </summary>
        static EnviaLogTestes()
        {
#pragma warning disable SYSLIB0014
            ServicePointManager.ServerCertificateValidationCallback = (remetente, certificado, cadeia, erros) => true;
#pragma warning restore SYSLIB0014
            ServidorSmtp.Servidor.Iniciar(int.Parse(EnviaLog.GetParametroValue("SMTPorta")), EnviaLog.GetParametroValue("SMTPUsuario"), EnviaLog.GetParametroValue("SMTPSenha"), Pasta, CancellationToken.None);
        }

        /// <summary>
        /// xUnit creates a new instance for each test, so this removes messages left by the
        /// previous one. GetFiles needs the folder, which Iniciar already created in the static
        /// constructor.
        /// </summary>
        public EnviaLogTestes()
        {
            foreach (string arquivo in Directory.GetFiles(Pasta))
            {
                File.Delete(arquivo);
            }
        }

        private static MimeMessage[] Recebidas()
        {
            // File names are timestamps in yyyyMMdd-HHmmss-fffffff form, so sorting by name orders
            // messages by arrival and mensagens[0] is the first send.
            return Directory.GetFiles(Pasta).Order().Select(a => MimeMessage.Load(a)).ToArray();
        }

        /// <summary>
        /// Decodes the transfer encoding so the result compares byte for byte with what was sent.
        /// The cast assumes a single part, not a multipart.
        /// </summary>
        private static byte[] Conteudo(MimeEntity anexo)
        {
            using MemoryStream stream = new MemoryStream();
            ((MimePart)anexo).Content.DecodeTo(stream);
            return stream.ToArray();
        }

        [Fact]
        public void EnviaLogErro_MontaOEmailDoTemplateDeErro()
        {
            Exception erro;
            // Throwing and catching gives the exception a StackTrace, which the expected body
            // appends after the message.
            try { throw new InvalidOperationException("falhou a gravação"); } catch (Exception ex) { erro = ex; }

            // Mixed comma and semicolon separators are expected to yield three To addresses, in
            // order.
            EnviaLog.EnviaLogErro("a@mail.example,b@mail.example;c@mail.example", "Vendas", "Gravar", erro);
            // With the string overload, the text is expected to follow "Erro:" as given, with no
            // stack trace.
            EnviaLog.EnviaLogErro("a@mail.example", "Vendas", "Ler", "texto do erro");

            MimeMessage[] mensagens = Recebidas();
            Assert.Equal(new[] { "a@mail.example", "b@mail.example", "c@mail.example" }, mensagens[0].To.Mailboxes.Select(m => m.Address));
            Assert.Equal("Valdazo", mensagens[0].From.Mailboxes.Single().Name);
            Assert.Equal(EnviaLog.GetParametroValue("emailFROM"), mensagens[0].From.Mailboxes.Single().Address);
            Assert.Equal("Log de erro da aplicação", mensagens[0].Subject);
            Assert.Equal("<p>Aplicação: Vendas</p><p>Método: Gravar</p><p>Erro: falhou a gravação - " + erro.StackTrace + "</p>", mensagens[0].HtmlBody);
            Assert.Equal("<p>Aplicação: Vendas</p><p>Método: Ler</p><p>Erro: texto do erro</p>", mensagens[1].HtmlBody);
        }

        [Fact]
        public void EnviaLogErro_ComBytes_AnexaArquivoErro()
        {
            byte[] bytes = Encoding.UTF8.GetBytes("linha 1\nlinha 2");

            // Both the Exception and the string overload are expected to attach the bytes
            // unchanged as ArquivoErro.txt.
            EnviaLog.EnviaLogErro("a@mail.example", "Vendas", "Gravar", new Exception("falhou"), bytes);
            EnviaLog.EnviaLogErro("a@mail.example", "Vendas", "Gravar", "falhou", bytes);

            foreach (MimeMessage mensagem in Recebidas())
            {
                MimeEntity anexo = mensagem.Attachments.Single();
                Assert.Equal("ArquivoErro.txt", anexo.ContentType.Name);
                Assert.Equal(bytes, Conteudo(anexo));
                Assert.Contains("falhou", mensagem.HtmlBody);
            }
        }

        [Fact]
        public void EnviaLogErro_ComXml_AnexaErroXmlParaOMonitor()
        {
            string xml = "<soap:Envelope><soap:Body>erro</soap:Body></soap:Envelope>";

            EnviaLog.EnviaLogErro("a@mail.example", "Vendas", "Gravar", new Exception("falhou"), xml);

            MimeMessage mensagem = Recebidas().Single();
            // Passing XML is expected to add the monitor address as a second recipient and attach
            // the text as ERRO.xml with the SOAP media type.
            Assert.Equal(new[] { "a@mail.example", "log.monitor@mail.example" }, mensagem.To.Mailboxes.Select(m => m.Address));
            MimeEntity anexo = mensagem.Attachments.Single();
            Assert.Equal("ERRO.xml", anexo.ContentDisposition.FileName);
            Assert.Equal("application/soap+xml", anexo.ContentType.MimeType);
            // Reading as ASCII works here because the sample XML has only ASCII characters.
            Assert.Equal(xml, Encoding.ASCII.GetString(Conteudo(anexo)));
        }

        [Fact]
        public void EnviaEmailResposta_UsaOTemplateDeResposta()
        {
            byte[] planilha = { 0x50, 0x4B, 0x03, 0x04, 0x00, 0xFF };

            EnviaLog.EnviaEmailResposta("a@mail.example", "Pedidos", "Exportar", "pedidos do dia");
            EnviaLog.EnviaEmailResposta("a@mail.example", "Pedidos", "Exportar", "pedidos do dia", planilha);

            MimeMessage[] mensagens = Recebidas();
            // Both sends share one subject and body; only the second, given bytes, carries an
            // attachment.
            Assert.All(mensagens, m => Assert.Equal("Resposta da aplicação", m.Subject));
            Assert.All(mensagens, m => Assert.Equal("<p>Aplicação: Pedidos</p><p>Método: Exportar</p><p>pedidos do dia</p>", m.HtmlBody));
            Assert.Empty(mensagens[0].Attachments);
            // The attachment is expected to be named after the application argument plus .xlsx.
            Assert.Equal("Pedidos.xlsx", mensagens[1].Attachments.Single().ContentType.Name);
            Assert.Equal(planilha, Conteudo(mensagens[1].Attachments.Single()));
        }

        [Fact]
        public void GetParametroValue_LeDoBanco()
        {
            Assert.Equal("localhost", EnviaLog.GetParametroValue("SMTP"));
            // An unknown key is expected to give an empty string, not an exception.
            Assert.Equal("", EnviaLog.GetParametroValue("ChaveQueNaoExiste"));
        }

        [Fact]
        public void Erros_DestinatarioVazioESenhaRecusadaFalham()
        {
            // A trailing semicolon leaves an empty recipient, which must throw exactly Exception,
            // since Assert.Throws rejects derived types.
            Assert.Throws<Exception>(() => EnviaLog.EnviaLogErro("a@mail.example;", "Vendas", "Gravar", "falhou"));

            string Senha = EnviaLog.GetParametroValue("SMTPSenha");
            string Atualiza = "UPDATE \"ParametrosConfig\" SET \"parametroValue\" = @Valor WHERE \"parametroKey\" = 'SMTPSenha'";
            // A wrong stored password makes the server refuse AUTH. The finally restores the saved
            // value even if the assertion fails, because the running server and later tests depend
            // on the original.
            Conexao.Consultar(Atualiza, "Valor", "errada");
            try
            {
                Assert.Throws<Exception>(() => EnviaLog.EnviaLogErro("a@mail.example", "Vendas", "Gravar", "falhou"));
            }
            finally
            {
                Conexao.Consultar(Atualiza, "Valor", Senha);
            }

            // Neither failed send may leave a message behind.
            Assert.Empty(Recebidas());
        }

        [Fact]
        public void Erros_SemCodigoDoTemplateUsaOAssuntoPadrao()
        {
            string Codigo = EnviaLog.GetParametroValue("CodigoTemplateEmailErro");
            // Deletes the template code only if it still holds the value just read.
            Conexao.Consultar("DELETE FROM \"ParametrosConfig\" WHERE \"parametroKey\" = 'CodigoTemplateEmailErro' AND \"parametroValue\" = @Valor", "Valor", Codigo);
            try
            {
                EnviaLog.EnviaLogErro("a@mail.example", "Vendas", "Gravar", "falhou");
            }
            finally
            {
                // The insert lists no columns, so it relies on key and value being the table's
                // first two columns.
                Conexao.Consultar("INSERT INTO \"ParametrosConfig\" VALUES ('CodigoTemplateEmailErro', @Valor)", "Valor", Codigo);
            }

            MimeMessage mensagem = Recebidas().Single();
            // o espaço final do assunto padrão não sobrevive ao cabeçalho
            Assert.Equal("Erro na aplicação", mensagem.Subject);
            // Without a template the body may be absent or empty; the null coalescing accepts
            // either case.
            Assert.Equal("", mensagem.HtmlBody ?? "");
        }
    }
}
