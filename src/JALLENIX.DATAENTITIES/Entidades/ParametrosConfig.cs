/*
 * Fetches the ParametrosConfig rows whose parametroKey column equals this object's parametroKey,
 * bound as a query parameter.
 */
using System.Data;

namespace JALLENIX.DATAENTITIES.Entidades
{
    public class ParametrosConfig
    {
        public string parametroKey { get; set; }

        public DataTable ListarFiltro()
        {
            return Conexao.Consultar("SELECT * FROM \"ParametrosConfig\" WHERE \"parametroKey\" = @parametroKey", "parametroKey", parametroKey);
        }
    }
}
