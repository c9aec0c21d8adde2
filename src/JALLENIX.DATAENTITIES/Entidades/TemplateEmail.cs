/*
 * Fetches the TemplateEmail rows matching this object's templateEmailId, bound as a parameter; an
 * unset id queries zero.
 */
using System.Data;

namespace JALLENIX.DATAENTITIES.Entidades
{
    public class TemplateEmail
    {
        public int templateEmailId { get; set; }

        public DataTable Listar()
        {
            return Conexao.Consultar("SELECT * FROM \"TemplateEmail\" WHERE \"templateEmailId\" = @templateEmailId", "templateEmailId", templateEmailId);
        }
    }
}
