/*
 * Provides the terminal's startup pieces: a single-instance check through a file lock, error
 * logging with a message box, reading a disk serial, and a connection dialog. Verifica first tries
 * the saved connection string and falls back to the dialog. Only after a successful test is
 * AC.StringConexao set and the string saved. The license form shows the disk serial; the main form
 * shows AC.PDV.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MySqlConnector;
using quanoTec.PDV.BLL;
using quanoTec.PDV.EF.Enum;

namespace quanoTec.PDV.Componentes
{
    public static class Processo
    {
        static FileStream trava;

        public static bool EmExecucao(string[] args)
        {
            try
            {
                trava = new FileStream(Application.StartupPath + "/terminal.lock", FileMode.OpenOrCreate);
                // Locks the first byte; a second instance's Lock throws IOException, so it reports
                // the program as running. The stream stays in the static field, holding the lock
                // for the process lifetime.
                trava.Lock(0, 1);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }
    }

    public static class Logs
    {
        public static void ErroBox(CodigoErro codigo, Exception ex)
        {
            File.AppendAllText(Application.StartupPath + "/erros.log", $"{DateTime.Now} {codigo} {ex}\n");
            MessageBox.Show(ex.Message, codigo.ToString());
        }
    }

    public static class ValidacaoSistema
    {
        public static string RetornarSerialHD()
        {
            // Trimmed content of the first block device serial file found under /sys/block, or
            // null when none exists.
            return Directory.GetDirectories("/sys/block").Select(d => d + "/serial").Where(File.Exists).Select(File.ReadAllText).FirstOrDefault()?.Trim();
        }
    }

    public class frmConfigurarConexaoDB : Form
    {
        static string arquivo = Application.StartupPath + "/conexao.txt";
        TextBox texto = new TextBox { Dock = DockStyle.Top };

        frmConfigurarConexaoDB()
        {
            Text = "Conexão com o banco de dados";
            var conectar = new Button { Text = "Conectar", Dock = DockStyle.Bottom };
            // DialogResult.None keeps the dialog open so the user can edit and retry.
            conectar.Click += (s, e) => DialogResult = Conectar(texto.Text) ? DialogResult.OK : DialogResult.None;
            Controls.Add(texto);
            Controls.Add(conectar);
        }

        static bool Conectar(string conexao)
        {
            try
            {
                // Opening and closing a connection tests the string; AC is updated only when this
                // succeeds.
                using (var db = new MySqlConnection(conexao))
                    db.Open();
                AC.StringConexao = conexao;
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Erro no banco de dados");
                return false;
            }
        }

        public static bool Verifica()
        {
            var conexao = File.Exists(arquivo) ? File.ReadAllText(arquivo).Trim() : null;
            if (conexao != null && Conectar(conexao))
                return true;
            var form = new frmConfigurarConexaoDB();
            // Prefills the saved string that failed, or a template when no file exists.
            form.texto.Text = conexao ?? "Server=localhost;Database=pdv;User ID=;Password=";
            if (form.ShowDialog() != DialogResult.OK)
                return false;
            // Saved only after a successful connection, so the next start skips the dialog.
            File.WriteAllText(arquivo, AC.StringConexao);
            return true;
        }
    }
}

namespace quanoTec.PDV.Terminal.UI
{
    class frmValidacaoOffline : Form
    {
        public frmValidacaoOffline()
        {
            Text = "Validação offline da licença";
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = "Terminal sem licença válida. Serial do disco: " + Componentes.ValidacaoSistema.RetornarSerialHD() });
        }
    }

    class frmPrincipal : Form
    {
        public frmPrincipal()
        {
            // Shows no number when IDPDV is null.
            Text = "Terminal PDV " + AC.PDV.IDPDV;
            WindowState = FormWindowState.Maximized;
        }
    }
}
