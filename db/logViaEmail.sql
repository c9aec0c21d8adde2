-- Tables and rows that logViaEmail reads: its settings and its e-mail templates.
CREATE TABLE IF NOT EXISTS "ParametrosConfig" (
    "parametroKey" varchar(100) PRIMARY KEY,
    "parametroValue" varchar(500) NOT NULL
);

CREATE TABLE IF NOT EXISTS "TemplateEmail" (
    "templateEmailId" integer PRIMARY KEY,
    "templateEmailSubject" varchar(200),
    "templateEmailBody" text,
    "templateEmailBlocoVar" text,
    "templateEmailBlocoVar1" text
);

INSERT INTO "TemplateEmail" VALUES
    (1, 'Log de erro da aplicação', '<p>Aplicação: @Aplicacao</p><p>Método: @Metodo</p><p>Erro: @MensasgemErro</p>', '', ''),
    (2, 'Resposta da aplicação', '<p>Aplicação: @Aplicacao</p><p>Método: @Metodo</p><p>@MensasgemErro</p>', '', '')
ON CONFLICT DO NOTHING;

-- The SMTP settings point at the stand-in in stubs/ServidorSmtp.
INSERT INTO "ParametrosConfig" VALUES
    ('CodigoTemplateEmailErro', '1'),
    ('CodigoTemplateEmailResposta', '2'),
    ('emailFROM', 'logviaemail@mail.example'),
    ('SMTP', 'localhost'),
    ('SMTPorta', '2525'),
    ('SMTPUsuario', 'logviaemail'),
    ('SMTPSenha', 'senha')
ON CONFLICT DO NOTHING;
