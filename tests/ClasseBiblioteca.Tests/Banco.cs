using System;
using System.Data;

namespace ClasseBiblioteca.Tests
{
    /// <summary>SQL com parâmetros @p0, @p1... pela própria BDTransaction da biblioteca, uma conexão por chamada.</summary>
    static class Banco
    {
        static T Roda<T>(Func<BDTransaction, T> f, object[] valores)
        {
            var bd = new BDTransaction();
            bd.AbreConexao();
            for (int i = 0; i < valores.Length; i++)
                bd.Comando.Parameters.AddWithValue("@p" + i, valores[i] ?? DBNull.Value);
            try { return f(bd); } finally { bd.FechaConexao(); }
        }

        /// <summary>Resultado de executaSQL: true só quando alguma linha foi afetada.</summary>
        public static bool Executa(string sql, params object[] valores) => Roda(bd => bd.executaSQL(sql), valores);

        public static DataTable Tabela(string sql, params object[] valores) => Roda(bd => bd.selectDataTable(sql), valores);

        /// <summary>Primeira célula, ou null sem linhas.</summary>
        public static object Valor(string sql, params object[] valores)
        {
            DataTable dt = Tabela(sql, valores);
            return dt.Rows.Count > 0 ? dt.Rows[0][0] : null;
        }
    }
}
