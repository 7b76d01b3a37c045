/*
 * Keeps one template id per finger in idsTemplates, where CamaBio.VALOR_INVALIDO marks an empty
 * slot. Capture fills the selected slot through CamaBio, and AtualizaDedos repaints all ten
 * buttons after every action. Captured fingers are shown green, the selected empty finger khaki,
 * and the rest in the default color. On OK, idHfir is taken from the first filled slot, and
 * CamaBio.setTemplateBuffer receives the whole array.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using UCBioBSP.Cama;
using UCBioBSP.Properties;

namespace UCBioBSP.Telas
{
    /// <summary>
    /// Cadastro de digitais no leitor CAMA: o usuário escolhe um dos dez dedos (0 a 9) sobre a
    /// figura das mãos e captura cada um. Com OK, idHfir é o handle que traz todos os dedos.
    /// </summary>
    public class Cadastro : Form
    {
        private CamaBio cama;
        /// <summary>
        /// The index is the finger number 0 to 9, the same value stored in each button's Tag.
        /// Button text shows index + 1.
        /// </summary>
        private uint[] idsTemplates = new uint[10];
        /// <summary>
        /// -1 means no finger is chosen yet, so Capture only asks for a selection.
        /// </summary>
        private int dedoSelecionado = -1;
        public uint idHfir = CamaBio.VALOR_INVALIDO;

        private PictureBox pbMaos;
        private PictureBox pbDigital;
        private Button[] btnDedos;
        private Button btnCapturar;
        private Button btnRemover;
        private Button btnConcluir;
        private Button btnCancelar;
        private Label lbStatus;
        private IContainer components = null;

        public Cadastro(CamaBio pCama)
        {
            cama = pCama;
            for (int i = 0; i < 10; i++)
                idsTemplates[i] = CamaBio.VALOR_INVALIDO;
            InitializeComponent();
            AtualizaDedos();
        }

        private void AtualizaDedos()
        {
            for (int i = 0; i < 10; i++)
            {
                if (cama.HaTempIdsTemplates(idsTemplates, i))
                    btnDedos[i].BackColor = Color.LightGreen;
                else if (i == dedoSelecionado)
                    btnDedos[i].BackColor = Color.Khaki;
                else
                    btnDedos[i].BackColor = SystemColors.Control;
            }
            // OK can be pressed only once at least one finger holds a template.
            btnConcluir.Enabled = cama.CountIdsTemplates(idsTemplates) > 0;
        }

        private void btnDedo_Click(object sender, EventArgs e)
        {
            dedoSelecionado = (int)((Button)sender).Tag;
            lbStatus.Text = "Dedo " + (dedoSelecionado + 1).ToString() + " selecionado";
            AtualizaDedos();
        }

        private void btnCapturar_Click(object sender, EventArgs e)
        {
            if (dedoSelecionado < 0)
            {
                lbStatus.Text = "Selecione um dedo";
                return;
            }
            lbStatus.Text = "Coloque o dedo no leitor";
            lbStatus.Refresh();
            uint idTemplate;
            // Passes 10 and the preview box's window handle to CamaBio. A non-zero result is shown
            // as the failure code, and the slot is left as it was.
            uint ret = cama.capturaTemplateRegistro(10, pbDigital.Handle, out idTemplate);
            if (ret != 0)
            {
                lbStatus.Text = "Falha na captura: " + ret.ToString();
                return;
            }
            pbDigital.Image = cama.getImagem(idTemplate);
            // When CamaBio rejects the id, the status reports that the print is already on another
            // finger, and the slot keeps its previous value.
            if (cama.setIdsTemplates(ref idsTemplates, dedoSelecionado, idTemplate))
                lbStatus.Text = "Dedo " + (dedoSelecionado + 1).ToString() + " cadastrado";
            else
                lbStatus.Text = "Digital já cadastrada em outro dedo";
            AtualizaDedos();
        }

        private void btnRemover_Click(object sender, EventArgs e)
        {
            if (dedoSelecionado >= 0 && cama.HaTempIdsTemplates(idsTemplates, dedoSelecionado))
            {
                cama.DeleteIdsTemplates(idsTemplates, dedoSelecionado);
                lbStatus.Text = "Dedo " + (dedoSelecionado + 1).ToString() + " removido";
            }
            AtualizaDedos();
        }

        private void btnConcluir_Click(object sender, EventArgs e)
        {
            // The loop stops at the first filled finger because idHfir is no longer invalid. For
            // example, with fingers 2 and 7 captured, idHfir is idsTemplates[2]. A second OK click
            // skips the loop because idHfir is already set.
            for (int i = 0; i < 10 && idHfir == CamaBio.VALOR_INVALIDO; i++)
            {
                if (cama.HaTempIdsTemplates(idsTemplates, i))
                {
                    idHfir = idsTemplates[i];
                    cama.setTemplateBuffer(idHfir, i, idsTemplates);
                }
            }
            DialogResult = DialogResult.OK;
        }

        private void btnCancelar_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.pbMaos = new PictureBox();
            this.pbDigital = new PictureBox();
            this.btnDedos = new Button[10];
            this.btnCapturar = new Button();
            this.btnRemover = new Button();
            this.btnConcluir = new Button();
            this.btnCancelar = new Button();
            this.lbStatus = new Label();
            this.SuspendLayout();
            // 
            // pbMaos
            // 
            this.pbMaos.Image = Resources.maos;
            this.pbMaos.Location = new Point(12, 12);
            this.pbMaos.Name = "pbMaos";
            this.pbMaos.Size = new Size(330, 200);
            this.pbMaos.SizeMode = PictureBoxSizeMode.StretchImage;
            // 
            // btnDedos: 0 a 4 são a mão direita (polegar ao mínimo), 5 a 9 a esquerda
            // 
            int[] posX = { 185, 215, 245, 275, 305, 155, 125, 95, 65, 35 };
            int[] posY = { 130, 40, 30, 40, 60, 130, 40, 30, 40, 60 };
            for (int i = 0; i < 10; i++)
            {
                this.btnDedos[i] = new Button();
                this.btnDedos[i].Location = new Point(posX[i] - 12, posY[i]);
                this.btnDedos[i].Name = "btnDedo" + i.ToString();
                this.btnDedos[i].Size = new Size(26, 26);
                this.btnDedos[i].Tag = i;
                this.btnDedos[i].Text = (i + 1).ToString();
                this.btnDedos[i].Click += new EventHandler(this.btnDedo_Click);
                this.pbMaos.Controls.Add(this.btnDedos[i]);
            }
            // 
            // pbDigital
            // 
            this.pbDigital.BorderStyle = BorderStyle.Fixed3D;
            this.pbDigital.Image = Resources.fingerprint;
            this.pbDigital.Location = new Point(354, 12);
            this.pbDigital.Name = "pbDigital";
            this.pbDigital.Size = new Size(150, 170);
            this.pbDigital.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // btnCapturar
            // 
            this.btnCapturar.Image = Resources.round_add_button;
            this.btnCapturar.Location = new Point(354, 190);
            this.btnCapturar.Name = "btnCapturar";
            this.btnCapturar.Size = new Size(48, 48);
            this.btnCapturar.Text = "+";
            this.btnCapturar.Click += new EventHandler(this.btnCapturar_Click);
            // 
            // btnRemover
            // 
            this.btnRemover.Image = Resources.rounded_delete_button_with_minus;
            this.btnRemover.Location = new Point(405, 190);
            this.btnRemover.Name = "btnRemover";
            this.btnRemover.Size = new Size(48, 48);
            this.btnRemover.Text = "-";
            this.btnRemover.Click += new EventHandler(this.btnRemover_Click);
            // 
            // btnConcluir
            // 
            this.btnConcluir.Image = Resources.round_done_button;
            this.btnConcluir.Location = new Point(456, 190);
            this.btnConcluir.Name = "btnConcluir";
            this.btnConcluir.Size = new Size(48, 48);
            this.btnConcluir.Text = "OK";
            this.btnConcluir.Click += new EventHandler(this.btnConcluir_Click);
            // 
            // btnCancelar
            // 
            this.btnCancelar.Image = Resources.round_delete_button;
            this.btnCancelar.Location = new Point(294, 218);
            this.btnCancelar.Name = "btnCancelar";
            this.btnCancelar.Size = new Size(48, 48);
            this.btnCancelar.Text = "X";
            this.btnCancelar.Click += new EventHandler(this.btnCancelar_Click);
            // 
            // lbStatus
            // 
            this.lbStatus.AutoSize = true;
            this.lbStatus.Location = new Point(12, 222);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Text = "Selecione um dedo";
            // 
            // Cadastro
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancelar;
            this.ClientSize = new Size(516, 274);
            this.Controls.Add(this.pbMaos);
            this.Controls.Add(this.pbDigital);
            this.Controls.Add(this.btnCapturar);
            this.Controls.Add(this.btnRemover);
            this.Controls.Add(this.btnConcluir);
            this.Controls.Add(this.btnCancelar);
            this.Controls.Add(this.lbStatus);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Cadastro";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Cadastro de digitais";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
