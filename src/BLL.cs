/*
 * Holds the process-wide connection string and licensed terminal in AC, checks license and
 * terminal-configuration rows through Dapper queries, and reports failures as ExceptionPDV
 * carrying a CodigoErro. AC.StringConexao must be set before Licencas is created, because its
 * connection is built from it at construction.
 */
using System;
using Dapper;
using MySqlConnector;
using quanoTec.PDV.EF.Enum;

namespace quanoTec.PDV.BLL
{
    public static class AC
    {
        public static string StringConexao;
        /// <summary>
        /// Filled by Licencas.Carregar; IDPDV stays null until a license is loaded.
        /// </summary>
        public static (int? IDPDV, ETipoPDV Tipo) PDV;
    }

    public class ConfiguracoesTerminalWindows
    {
        public ConfiguracoesTerminalWindows(int idPDV)
        {
            using (var conexao = new MySqlConnection(AC.StringConexao))
                if (conexao.QueryFirstOrDefault<int?>("SELECT IDPDV FROM ConfiguracoesTerminalWindows WHERE IDPDV = @idPDV", new { idPDV }) == null)
                    throw new ExceptionPDV(CodigoErro.TerminalSemConfiguracao);
        }
    }
}

namespace quanoTec.PDV.BLL.Entity
{
    public class Licencas : IDisposable
    {
        MySqlConnection conexao = new MySqlConnection(AC.StringConexao);

        public void Carregar(ETipoPDV tipo, string serialHD)
        {
            // Only licenses valid through today count; with several matches the first returned row
            // wins.
            var ids = conexao.Query<int?>("SELECT IDPDV FROM Licencas WHERE Tipo = @tipo AND SerialHD = @serialHD AND Validade >= CURDATE()", new { tipo, serialHD }).AsList();
            if (ids.Count == 0)
                throw new ExceptionPDV(CodigoErro.FalhaLicenca);
            AC.PDV = (ids[0], tipo);
        }

        public void Dispose() => conexao.Dispose();
    }
}

namespace quanoTec.PDV.EF.Enum
{
    public enum CodigoErro
    {
        ErroInterno,
        ErroTransacao,
        FalhaLicenca,
        TerminalSemConfiguracao
    }

    public enum ETipoPDV
    {
        Terminal
    }

    public class ExceptionPDV : Exception
    {
        public CodigoErro CodigoErro { get; }

        /// <summary>
        /// The message is the enum name, for example FalhaLicenca.
        /// </summary>
        public ExceptionPDV(CodigoErro codigo) : base(codigo.ToString())
        {
            CodigoErro = codigo;
        }
    }
}
