/*
 * Exercises the vehicle side of ClasseBiblioteca against the shared database of the Banco
 * collection. Each test first deletes and reinserts its own rows through Banco and the Veiculo
 * helper, then calls Consulta, Grava or Deleta and checks both the returned value and the stored
 * columns. Most tests pair a found case with a not-found key such as 6999999 or R6999999.
 * Depending on the method, a not-found key is expected to yield 0, -1, an empty string, null,
 * false or an empty table. Theory cases reuse the same vehicle and monitoring keys, so every case
 * reseeds those rows before calling the library and no case relies on an earlier one.
 */
using System;
using System.Data;
using System.Linq;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>
    /// Vehicles, trackers, accessories, sensor status and maintenance. Rows of this file
    /// use keys 6000000-6999999: company 6000001, vehicles 60001xx, monitorings 60002xx.
    /// </summary>
    [Collection("Banco")]
    public class VeiculoTests
    {
        /// <summary>
        /// Company code for nearly every seeded row; Emp + 1 appears once as the second company of
        /// a vehicle with two trackers.
        /// </summary>
        const int Emp = 6000001;

        // A vehicle of company emp, replacing any earlier row with its code.
        static void Veiculo(int cdVeic, string rastr, string placa, string rastr2 = null, int emp = Emp, int? cdTipoCar = null)
        {
            // Deleting by code first lets the helper run again on a dirty database or in a later
            // theory case without leaving a second row with the same code.
            Banco.Executa("DELETE FROM Veiculo WHERE cdVeic = @p0", cdVeic);
            // Security level '1', account 'C2' and maintenance flag 0 are fixed here; the level
            // test relies on the stored level not being "5" before its first call, so that the
            // first call counts as a change.
            Banco.Executa("INSERT INTO Veiculo (cdVeic, cdEmpRastrea, cdEnderRastr, nrPlaca, cdEnderRastr2, cdTipoCar, nrNivelSeg, nrContaEmpRastr2, flSitManut) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, '1', 'C2', 0)", cdVeic, emp, rastr, placa, rastr2, cdTipoCar);
        }

        [Fact]
        public void DadosDoVeiculo_DevolveUmOuDoisRastreadores()
        {
            Veiculo(6000101, "R6000101", "PLA6101");
            Veiculo(6000102, "R6000102", "PLA6102", "R6000192");
            // The helper never writes cdEmpRastrea2, so the second company is set by hand to show
            // that DadosDoVeiculo reads it apart from cdEmpRastrea.
            Banco.Executa("UPDATE Veiculo SET cdEmpRastrea2 = @p1 WHERE cdVeic = @p0", 6000102, Emp + 1);

            var um = Consulta.DadosDoVeiculo(Emp, "R6000101");
            // With rastr2 omitted, the vehicle comes back with codigoRastreador2 as an empty
            // string, not null.
            Assert.Equal((6000101, Emp, "R6000101", "", "PLA6101"), (um.codigoVeiculo, um.codigoEmpRastrea, um.codigoRastreador, um.codigoRastreador2, um.numeroPlaca));
            var dois = Consulta.DadosDoVeiculo(Emp, "R6000102");
            Assert.Equal(("R6000102", "R6000192"), (dois.codigoRastreador, dois.codigoRastreador2));
            Assert.Equal((Emp, Emp + 1), (dois.codigoEmpRastrea, dois.codigoEmpRastrea2));
            // An unknown tracker gives a default result with codigoVeiculo 0 instead of throwing.
            Assert.Equal(0, Consulta.DadosDoVeiculo(Emp, "R6999999").codigoVeiculo);

            // The overload with a third argument returns a DataTable instead of a tuple; the test
            // passes arbitrary text there and checks only that one row or none comes back.
            var tabela = Consulta.DadosDoVeiculo(Emp, "R6000102", "qualquer");
            Assert.Equal("PLA6102", Assert.Single(tabela.Rows.Cast<DataRow>())["nrPlaca"]);
            Assert.Empty(Consulta.DadosDoVeiculo(Emp, "R6999999", "qualquer").Rows);
        }

        [Fact]
        public void PlacaCodigoERastreadorDoVeiculo()
        {
            Veiculo(6000111, "R6000111", "PLA6111");

            Assert.Equal("PLA6111", Consulta.PlacaDoVeiculo(Emp, "R6000111"));
            // The lookups differ in their not-found value: PlacaDoVeiculo gives an empty string,
            // CodigoDoVeiculo gives -1 and RastreadorDoVeiculo gives an empty string.
            Assert.Equal("", Consulta.PlacaDoVeiculo(Emp, "R6999999"));
            Assert.Equal(6000111, Consulta.CodigoDoVeiculo(Emp, "R6000111"));
            // The named argument pplaca makes the lookup go by plate, with the tracker argument
            // left out.
            Assert.Equal(6000111, Consulta.CodigoDoVeiculo(Emp, pplaca: "PLA6111"));
            Assert.Equal(-1, Consulta.CodigoDoVeiculo(Emp, "R6999999"));
            Assert.Equal("R6000111", Consulta.RastreadorDoVeiculo(Emp, "PLA6111"));
            Assert.Equal("", Consulta.RastreadorDoVeiculo(Emp, ""));
        }

        [Fact]
        public void VeiculosEmMonitoracao_SoAsAtivas()
        {
            // Every monitoring of the company is cleared, not only these four, so rows from
            // earlier runs cannot change the counts checked below.
            Banco.Executa("DELETE FROM Monitoracao WHERE cdEmpRastrea = @p0", Emp);
            // cdMonit, cdVeic, viagem, situação: 203 has no trip, 204 is closed.
            foreach (var m in new[] { (6000201, 6000121, 61, 1), (6000202, 6000122, 62, 1), (6000203, 6000123, 0, 1), (6000204, 6000124, 64, 0) })
            {
                // The vehicle code also serves as the suffix of the tracker and of the plate, so
                // R6000121 and PLA6000121 belong to vehicle 6000121.
                Veiculo(m.Item2, "R" + m.Item2, "PLA" + m.Item2);
                Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdVeic, cdEmpRastrea, cdEndRastr, cdViag, nrPlacaVeic, flSituacao) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    m.Item1, m.Item2, Emp, "R" + m.Item2, m.Item3, "PLA" + m.Item2, m.Item4);
            }

            var lista = Consulta.VeiculosEmMonitoracao(Emp);
            // Monitorings 201 to 203 have situation 1 and are listed, including 203, which has no
            // trip; 204, with situation 0, is left out.
            Assert.Equal(new[] { 6000201, 6000202, 6000203 }, lista.Select(v => v.codigoMonitoracao).OrderBy(c => c));
            var v1 = lista.Single(v => v.codigoMonitoracao == 6000201);
            Assert.Equal((6000121, "R6000121", 61, "PLA6000121"), (v1.codigoVeiculo, v1.codigoRastreador, v1.codigoViagem, v1.numeroPlaca));
            // The "SemAE" list holds only the monitorings that have a trip, so 6000203, with
            // cdViag 0, drops out; the tracker code is in column 0.
            Assert.Equal(new[] { "R6000121", "R6000122" }, Consulta.VeiculosEmMonitoracaoSemAE(Emp).Rows.Cast<DataRow>().Select(r => (string)r[0]).OrderBy(r => r));
            // Code and plate pairs follow the same filter as VeiculosEmMonitoracao, so all three
            // active vehicles appear, joined here as "code plate" for comparison.
            Assert.Equal(new[] { "6000121 PLA6000121", "6000122 PLA6000122", "6000123 PLA6000123" }, Consulta.CodigoEPlacaVeiculoEmMonitoracao(Emp).Select(t => t.Item1 + " " + t.Item2).OrderBy(c => c));
            Assert.Empty(Consulta.VeiculosEmMonitoracao(6999999));
            // The company is found even for the closed monitoring 6000204, so this lookup does not
            // filter by situation; an unknown monitoring gives 0.
            Assert.Equal(Emp, Consulta.BuscaEmpresaRastreamentoDaMonitoracao(6000204));
            Assert.Equal(0, Consulta.BuscaEmpresaRastreamentoDaMonitoracao(6999999));
        }

        [Fact]
        public void DadosDaEmpresaDeRastreamento_LeInteligenciaEmbarcada()
        {
            Banco.Executa("DELETE FROM EmpRastreamento WHERE cdEmpRastrea = @p0", Emp);
            Banco.Executa("INSERT INTO EmpRastreamento (cdEmpRastrea, vlInteligenciaEmb) VALUES (@p0, 3)", Emp);

            // The method returns vlInteligenciaEmb, 3 here, and returns 0 when the company has no
            // EmpRastreamento row.
            Assert.Equal(3, Consulta.DadosDaEmpresaDeRastreamento(Emp));
            Assert.Equal(0, Consulta.DadosDaEmpresaDeRastreamento(6999999));
        }

        [Fact]
        public void SegundoRastreador_GravaAtualizaEConsulta()
        {
            // The second-tracker table is cleaned through BDTransactionTecnologia, which is opened
            // and closed around the one statement, rather than through Banco.
            var tecnologia = new BDTransactionTecnologia();
            tecnologia.AbreConexao();
            tecnologia.executaSQL("DELETE FROM SegundoRastreador WHERE veiId_Pri = 'P6000131'", 1);
            tecnologia.FechaConexao();

            // Links primary P6000131 to secondary S6000131; the lookups below then work from
            // either side.
            Assert.True(Grava.SegundoRastreador("P6000131", "S6000131"));
            var segundo = Consulta.SegundoRastreador("S6000131");
            // Looking up the secondary reports ESegundo true along with its primary.
            Assert.Equal((true, "P6000131"), (segundo.ESegundo, segundo.codigoRastreadorPrimario));
            // Looking up the primary itself reports ESegundo false.
            Assert.False(Consulta.SegundoRastreador("P6000131").ESegundo);

            // AtualizaSegundoRastreador replaces the secondary of an existing primary, so
            // RastreadorPrimario then shows S6000132.
            Assert.True(Grava.AtualizaSegundoRastreador("P6000131", "S6000132"));
            var primario = Consulta.RastreadorPrimario("P6000131");
            Assert.Equal(("P6000131", "S6000132"), (primario.rastreadorPrimario, primario.rastreadorSegundario));
            // For an unknown primary the update returns false, and the lookup leaves
            // rastreadorSegundario null.
            Assert.False(Grava.AtualizaSegundoRastreador("P6999999", "S6000132"));
            Assert.Null(Consulta.RastreadorPrimario("P6999999").rastreadorSegundario);
        }

        [Fact]
        public void AtualizaDadosDoVeiculo_SoOQueMudou()
        {
            Veiculo(6000141, "R6000141", "PLA6141");
            // The company's equipment models are removed so that MOD6, written by the call below,
            // is checked as a new row.
            Banco.Executa("DELETE FROM ModeloEquip WHERE cdEmpRastrea = @p0", Emp);

            // "" clears nrContaEmpRastr2; -1 leaves a flag alone; null leaves a text alone.
            Assert.True(Grava.AtualizaDadosDoVeiculo(Emp, "R6000141", "CONTA", "", "3", null, "SRV", 1, 1, -1, -1, -1, -1, -1, 1, "MOD6", "Modelo 6"));
            // The ten columns are read in a fixed order so that ItemArray lines up with the
            // expected array.
            var linha = Banco.Tabela("SELECT nrContaEmpRastr, nrContaEmpRastr2, nrNivelSeg, nrVersaoFirmware, dsServidor, flIniciouViagem, flTpRastGPRS, flTpRastSatelital, flPossuiTelemetria, cdModeloEquip FROM Veiculo WHERE cdVeic = @p0", 6000141).Rows[0];
            // Read against the call: "" for the second account is stored as DBNull, a null
            // firmware text stays DBNull, and flags passed as -1 leave columns such as
            // flTpRastSatelital at DBNull.
            Assert.Equal(new object[] { "CONTA", DBNull.Value, "3", DBNull.Value, "SRV", 1, 1, DBNull.Value, 1, "MOD6" }, linha.ItemArray);
            // The trailing model code and description also produce a ModeloEquip row.
            Assert.Equal("Modelo 6", Banco.Valor("SELECT dsModeloEquip FROM ModeloEquip WHERE cdModeloEquip = @p0", "MOD6"));

            // Nothing differs any more, so no UPDATE is sent.
            Assert.False(Grava.AtualizaDadosDoVeiculo(Emp, "R6000141", "CONTA", null, "3", null, "SRV", null, 1, -1, -1, -1, -1, -1, 1));
            // An unknown tracker also gives false, since there is no row to compare or update.
            Assert.False(Grava.AtualizaDadosDoVeiculo(Emp, "R6999999", "CONTA", null, null, null, null, null, -1, -1, -1, -1, -1));

            // Left out, the client account and the telemetry flag keep their stored values.
            Banco.Executa("UPDATE Veiculo SET cdContaTecCli = 7 WHERE cdVeic = @p0", 6000141);
            // This shorter call differs from the stored row only in the server, SRV2, so it
            // returns true.
            Assert.True(Grava.AtualizaDadosDoVeiculo(Emp, "R6000141", "CONTA", null, "3", null, "SRV2", null, 1, -1, -1, -1, -1));
            // The cdContaTecCli value of 7 set by hand and the flPossuiTelemetria of 1 from the
            // first call both survive this update.
            Assert.Equal(new object[] { "SRV2", 7, 1 }, Banco.Tabela("SELECT dsServidor, cdContaTecCli, flPossuiTelemetria FROM Veiculo WHERE cdVeic = @p0", 6000141).Rows[0].ItemArray);
        }

        [Fact]
        public void AtualizaNivelSensoresELayoutDoVeiculo()
        {
            Veiculo(6000151, "R6000151", "PLA6151");

            Assert.True(Grava.AtualizaNiveSeguranca(Emp, "R6000151", "5"));
            // Writing the same level again returns false, so the result tells whether a value
            // actually changed.
            Assert.False(Grava.AtualizaNiveSeguranca(Emp, "R6000151", "5"));
            // An unknown tracker returns false.
            Assert.False(Grava.AtualizaNiveSeguranca(Emp, "R6999999", "5"));
            Assert.Equal("5", Banco.Valor("SELECT nrNivelSeg FROM Veiculo WHERE cdVeic = @p0", 6000151));

            Assert.True(Grava.AtualizaSensorDoVeiculo(Emp, "R6000151", "porta", "bau", "", "trava"));
            // Case alone is no change.
            Assert.False(Grava.AtualizaSensorDoVeiculo(Emp, "R6000151", "PORTA", "Bau", "", "trava"));
            var sensores = Consulta.SensoresDoVeiculo(Emp, "R6000151");
            // Sensor names are stored in upper case, which is why the differently cased second
            // call matched; the empty third sensor stays empty.
            Assert.Equal(new object[] { "PORTA", "BAU", "", "TRAVA" }, sensores.Rows[0].ItemArray);
            // An unknown tracker gives an empty table.
            Assert.Empty(Consulta.SensoresDoVeiculo(Emp, "R6999999").Rows);

            // The layout update takes the vehicle code, not the tracker, and stores the number in
            // the text column nrContaEmpRastr, which is read back as "7".
            Assert.True(Grava.AtualizaLayoutDoVeiculo(Emp, 6000151, 7));
            Assert.False(Grava.AtualizaLayoutDoVeiculo(Emp, 6999999, 7));
            Assert.Equal("7", Banco.Valor("SELECT nrContaEmpRastr FROM Veiculo WHERE cdVeic = @p0", 6000151));
        }

        [Fact]
        public void Acessorios_DaTecnologiaEDoVeiculo()
        {
            Banco.Executa("DELETE FROM AcessorioTecnologia WHERE cdEmpRastrea = @p0", Emp);
            Banco.Executa("DELETE FROM AcessVeic WHERE cdVeic = @p0", 6000161);
            Veiculo(6000161, "R6000161", "PLA6161");

            // ListaAcessorios adds an accessory type once per company; repeating type 61 returns
            // false.
            Assert.True(Grava.ListaAcessorios(Emp, 61, "Trava"));
            Assert.True(Grava.ListaAcessorios(Emp, 62, "Sirene"));
            Assert.False(Grava.ListaAcessorios(Emp, 61, "Trava"));
            Assert.Equal("Sirene", Banco.Valor("SELECT dsTpAcess FROM AcessorioTecnologia WHERE cdEmpRastrea = @p0 AND nrTpAcessTecn = @p1", Emp, 62));
            // Nobody writes the accessory-type mapping: 61 maps to 23, 62 stays unmapped.
            Banco.Executa("UPDATE AcessorioTecnologia SET nrTpAcessOpen = 23, cdAcess = 6000161 WHERE cdEmpRastrea = @p0 AND nrTpAcessTecn = 61", Emp);

            var trava = Consulta.AcessoriosTecnologia(Emp, 61);
            Assert.Equal((61, 23), (trava.tipoAcessorioTecnologia, trava.tipoAcessorioElvilor));
            // An unmapped type reports -1 as its mapping, and type 69, which was never listed,
            // reports tipoAcessorioTecnologia 0.
            Assert.Equal(-1, Consulta.AcessoriosTecnologia(Emp, 62).tipoAcessorioElvilor);
            Assert.Equal(0, Consulta.AcessoriosTecnologia(Emp, 69).tipoAcessorioTecnologia);
            // Without a type, the method lists every type of the company: one mapped to 23 and one
            // unmapped.
            Assert.Equal(new[] { -1, 23 }, Consulta.AcessoriosTecnologia(Emp).Select(a => a.tipoAcessorioElvilor).OrderBy(a => a));
            // AcessoriosOpen returns only the mapping and gives 0, not -1, for the unmapped type
            // 62.
            Assert.Equal((23, 0), (Consulta.AcessoriosOpen(Emp, 61), Consulta.AcessoriosOpen(Emp, 62)));

            // The vehicle gets accessory 23 once; a second call returns false.
            Assert.True(Grava.AcessoriosNoVeiculo(Emp, 6000161, 23));
            Assert.False(Grava.AcessoriosNoVeiculo(Emp, 6000161, 23));
            // The check looks for the accessory type on the vehicle, so 24 is not found.
            Assert.True(Consulta.VerificaCadastroAcessoriosVeic(6000161, 23));
            Assert.False(Consulta.VerificaCadastroAcessoriosVeic(6000161, 24));
            Assert.True(Consulta.AcessorioCadastradoNoVeiculo(Emp, 6000161, 6000161));
            Assert.False(Consulta.AcessorioCadastradoNoVeiculo(Emp, 6000161, 6999999));
        }

        // Commands 76 and 77 need accessories 23 and 24; command 1 needs none.
        [Theory]
        [InlineData(76, true)]
        [InlineData(77, false)]
        [InlineData(1, true)]
        public void AcessoriosDoVeiculo_LiberaComandoSoComOAcessorio(int comando, bool liberado)
        {
            // Every case reseeds exactly one accessory, 23, so the outcome depends only on the
            // command number.
            Banco.Executa("DELETE FROM AcessVeic WHERE cdVeic = @p0", 6000162);
            Banco.Executa("INSERT INTO AcessVeic (cdVeic, cdTpAcess) VALUES (@p0, 23)", 6000162);

            Assert.Equal(liberado, Consulta.AcessoriosDoVeiculo(Emp, 6000162, comando));
        }

        // Accessory 29 (temperature) goes only onto a body whose flag is 1.
        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        public void AcessorioDeTemperatura_SoEmCarroceriaQueRecebe(int flRecebe, bool recebe)
        {
            // The body type gets this case's flag and is linked through cdTipoCar; clearing the
            // accessories first keeps accessory 29 from being refused as a duplicate.
            Banco.Executa("DELETE FROM TipoCarroceria WHERE cdTipoCar = @p0", 6000171);
            Banco.Executa("INSERT INTO TipoCarroceria (cdTipoCar, flRecebeSensorTemperatura) VALUES (@p0, @p1)", 6000171, flRecebe);
            Banco.Executa("DELETE FROM AcessVeic WHERE cdVeic = @p0", 6000171);
            Veiculo(6000171, "R6000171", "PLA6171", cdTipoCar: 6000171);

            // All three answers follow the flag: the body check, whether accessory 29 is written,
            // and whether it is then found.
            Assert.Equal(recebe, Consulta.CarroceriaPossueSensorTemperatura(6000171));
            Assert.Equal(recebe, Grava.AcessoriosNoVeiculo(Emp, 6000171, 29));
            Assert.Equal(recebe, Consulta.VerificaCadastroAcessoriosVeic(6000171, 29));
        }

        [Fact]
        public void StatusDeEventos_GravaConsultaEApaga()
        {
            // Run first as clean-up; its result is ignored because the row may not exist yet.
            Deleta.StatusEventoVeiculo(Emp, 6000181);

            Assert.True(Grava.VeiculoComStatusDeEventos(Emp, 6000181, "R6000181"));
            Assert.Equal("R6000181", Banco.Valor("SELECT cdEnderRastr FROM StatusEventoVeiculo WHERE cdVeic = @p0", 6000181));
            var status = Consulta.VeiculoPossueStatusDeEventos(Emp, 6000181);
            // A new status row stores the given tracker and starts with flAtuadorBau 0; an unknown
            // vehicle gives cdVeic 0.
            Assert.Equal((6000181, 0), (status.cdVeic, status.flAtuadorBau));
            Assert.Equal(0, Consulta.VeiculoPossueStatusDeEventos(Emp, 6999999).cdVeic);

            // Deleting returns true only when a row was removed, so the second call gives false.
            Assert.True(Deleta.StatusEventoVeiculo(Emp, 6000181));
            Assert.False(Deleta.StatusEventoVeiculo(Emp, 6000181));
        }

        // Each description, with or without accents, sets its own column and no other.
        [Theory]
        [InlineData("Trava Baú Lateral", "flAtuadorBauLateral")]
        [InlineData("Trava Baú Traseiro", "flAtuadorBauTraseiro")]
        [InlineData("Trava Baú", "flAtuadorBau")]
        [InlineData("Sensor Baú Lateral", "flSensorBauLateral")]
        [InlineData("Botão de Pânico", "flSensorPanico")]
        [InlineData("Ignição", null)]
        public void AtualizaStatusEventoVeiculo_ColunaDaDescricao(string descricao, string coluna)
        {
            // The status row is rebuilt for every case, so only the flag set by this case can be
            // 1.
            Deleta.StatusEventoVeiculo(Emp, 6000182);
            Grava.VeiculoComStatusDeEventos(Emp, 6000182, "R6000182");

            // The method returns true only when the description maps to a column; "Ignição" maps
            // to none.
            Assert.Equal(coluna != null, Grava.AtualizaStatusEventoVeiculo(Emp, 6000182, "R6000182", descricao, 1));
            var linha = Banco.Tabela("SELECT flAtuadorBau, flAtuadorBauLateral, flAtuadorBauTraseiro, flSensorBauLateral, flSensorPanico FROM StatusEventoVeiculo WHERE cdVeic = @p0", 6000182);
            // SingleOrDefault throws if more than one column holds 1, so a description that sets
            // two columns fails the test; null means no column was set.
            Assert.Equal(coluna, linha.Columns.Cast<DataColumn>().SingleOrDefault(c => linha.Rows[0][c] is int v && v == 1)?.ColumnName);
            Assert.False(Grava.AtualizaStatusEventoVeiculo(Emp, 6999999, "R6999999", descricao, 1));
        }

        // A status Ativado for more than 60 minutes raises alert 329 on the monitoring.
        [Theory]
        [InlineData(61, true)]
        [InlineData(30, false)]
        public void AtualizaStatusEventoVeiculo_AtivadoHaMaisDe60MinutosGeraAlerta329(int minutos, bool alerta)
        {
            Deleta.StatusEventoVeiculo(Emp, 6000185);
            Grava.VeiculoComStatusDeEventos(Emp, 6000185, "R6000185");
            // Puts the panic flag at 1 with its change time set back by 61 or 30 minutes, either
            // side of the 60-minute limit.
            Banco.Executa("UPDATE StatusEventoVeiculo SET flSensorPanico = 1, dtAltPanico = @p1 WHERE cdVeic = @p0", 6000185, DateTime.Now.AddMinutes(-minutos));
            Banco.Executa("DELETE FROM Monitoracao WHERE cdMonit = @p0", 6000285);
            Banco.Executa("DELETE FROM MonitNConf WHERE cdMonit = @p0", 6000285);
            // The monitoring is tied to the vehicle only by tracker R6000185 and the company;
            // MonitNConf was cleared so that an alert left by an earlier case cannot count.
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdEmpRastrea, cdEndRastr, flSituacao, flSupervisor) VALUES (@p0, @p1, 'R6000185', 0, 0)", 6000285, Emp);
            // Alert type 329 is created only when it is missing, since other rows may already use
            // it.
            Banco.Executa("IF NOT EXISTS (SELECT 1 FROM TipoNConf WHERE cdTpNConf = 329) INSERT INTO TipoNConf (cdTpNConf, vlPrioridade) VALUES (329, 1)");

            Grava.AtualizaStatusEventoVeiculo(Emp, 6000185, "R6000185", "Botão de Pânico", 0);
            // The alert must be found exactly once when expected and not at all otherwise.
            Assert.Equal(alerta, Banco.Tabela("SELECT N.mmNConf FROM MonitNConf M INNER JOIN NCONF N ON N.cdNConf = M.cdNConf WHERE M.cdMonit = @p0 AND N.cdTpNConf = 329", 6000285).Rows.Count == 1);
        }

        // Positions 0.0001 degree apart in a minute are "at the coordinates" (1) unless the
        // reported speed is above 0; 0.01 degree is in transit (2); a movement macro since the
        // event gives 3; an open maintenance for cause 17 gives 5; no speed gives -1, each call
        // giving its connection back (more calls than the pool holds).
        [Theory]
        [InlineData(0.0001, null, 0, null, -1)]
        [InlineData(0.0001, 0, 0, null, 1)]
        [InlineData(0.0001, 40, 0, null, 2)]
        [InlineData(0.01, 0, 0, null, 2)]
        [InlineData(0.0001, 0, 9, null, 3)]
        [InlineData(0.0001, 0, 0, "|17|", 5)]
        public void SituacaoDoVeiculoEmTransito(double desvio, int? velocidade, int macro, string causa, int situacao)
        {
            // One fixed instant serves as the position, message and maintenance time, and the
            // query window reaches one hour back from it.
            DateTime agora = new DateTime(2026, 12, 14, 10, 0, 0);
            Veiculo(6000191, "R6000191", "PLA6191");
            Banco.Executa("DELETE FROM Monitoracao WHERE cdMonit = @p0", 6000291);
            Banco.Executa("DELETE FROM MonitHistPos WHERE cdMonit = @p0", 6000291);
            Banco.Executa("DELETE FROM Mensagens WHERE cdMonit = @p0", 6000291);
            Banco.Executa("DELETE FROM HistManutVeic WHERE cdVeic = @p0", 6000191);
            // The last and previous positions are one minute apart and differ only in latitude, by
            // desvio degrees.
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdVeic, cdEmpRastrea, flSituacao, vlUltPosLat, vlUltPosLong, vlPosAntLat, vlPosAntLong, dtUltPos, dtPosAnt) VALUES (@p0, @p1, @p2, 1, -23.5, -46.6, @p3, -46.6, @p4, @p5)",
                6000291, 6000191, Emp, -23.5 + desvio, agora, agora.AddMinutes(-1));
            // A null velocidade stores a history position with no speed, which the first case
            // expects to give -1.
            Banco.Executa("INSERT INTO MonitHistPos (cdMonit, dtPos, vlVelocidade) VALUES (@p0, @p1, @p2)", 6000291, agora, velocidade);
            // The message code reuses the monitoring code through @p0.
            if (macro > 0) Banco.Executa("INSERT INTO Mensagens (cdMsg, cdMonit, dtCriacao, cdMacro) VALUES (@p0, @p0, @p1, @p2)", 6000291, agora, macro);
            // The maintenance is left open (situation 0) with the case's cause text, such as
            // "|17|".
            if (causa != null) Banco.Executa("INSERT INTO HistManutVeic (cdVeic, dtSolicita, dtIncl, dsCausaManut, flSituacao) VALUES (@p0, @p1, @p1, @p2, 0)", 6000191, agora, causa);

            Assert.Equal(situacao, Consulta.SituacaoDoVeiculoEmTransito(Emp, 6000291, agora.AddHours(-1)));
            // An unknown monitoring gives -1.
            Assert.Equal(-1, Consulta.SituacaoDoVeiculoEmTransito(Emp, 6999999, agora));
            int conexoes = ConexaoTests.ConexoesAoBanco();
            // Only in the no-speed case, 101 more calls are made; afterwards the open connections
            // must be between 1 and the count taken before, so the -1 path must release its
            // connection.
            for (int i = 0; velocidade == null && i < 101; i++)
                Assert.Equal(-1, Consulta.SituacaoDoVeiculoEmTransito(Emp, 6000291, agora));
            Assert.InRange(ConexaoTests.ConexoesAoBanco(), 1, conexoes);
        }

        // The latest request of the vehicle (or of the trailer) counts when its situation is 0
        // or 2 and one of its registered causes pairs with the alert; alert 1006 pairs with any.
        [Theory]
        [InlineData("5|48", 0, 2, 0, true)]
        [InlineData("5|48", 2, 1029, 0, true)]
        [InlineData("5|48", 1, 2, 0, false)]
        [InlineData("5|48", 0, 904, 0, false)]
        [InlineData("6999999", 0, 1006, 0, false)]
        [InlineData("|13", 0, 1006, 0, true)]
        [InlineData("13", 0, 904, 6000193, true)]
        [InlineData("10", 0, 6, 6000193, true)]       // baú traseiro da carreta cobre o alerta de baú
        [InlineData("10", 0, 1029, 6000193, false)]   // e não o de antena
        public void VeiculoEmManutencao_CausaQueCobreOAlerta(string causas, int situacao, int alerta, int carreta, bool coberto)
        {
            // Causes 5, 10, 13 and 48 are registered, so the case with cause 6999999 uses one that
            // is not.
            foreach (int causa in new[] { 5, 10, 13, 48 })
            {
                Banco.Executa("DELETE FROM TpAcessMotivoManut WHERE cdMotivoManutencao = @p0", causa);
                Banco.Executa("INSERT INTO TpAcessMotivoManut (cdMotivoManutencao) VALUES (@p0)", causa);
            }
            // 6000192 is the vehicle under test and 6000193 is its trailer.
            Veiculo(6000192, "R6000192", "PLA6192");
            Veiculo(6000193, "R6000193", "PLA6193");
            Banco.Executa("DELETE FROM HistManutVeic WHERE cdVeic IN (6000192, 6000193)");
            // An older request with another situation is ignored.
            Banco.Executa("INSERT INTO HistManutVeic (cdVeic, dtSolicita, dsCausaManut, flSituacao) VALUES (@p0, @p1, '5|13|48', 1)", 6000192, new DateTime(2026, 1, 1));
            // The case's request, later than the ignored one, goes to the trailer when carreta is
            // set and to the vehicle otherwise.
            Banco.Executa("INSERT INTO HistManutVeic (cdVeic, dtSolicita, dsCausaManut, flSituacao) VALUES (@p0, @p1, @p2, @p3)", carreta > 0 ? carreta : 6000192, new DateTime(2026, 2, 1), causas, situacao);

            Assert.Equal(coberto, Consulta.VeiculoEmManutencao(Emp, "R6000192", alerta, carreta));
            // This check reads only the cause table: 48 was registered above, 6999999 was not.
            Assert.True(Consulta.ConsultaCausaDaManutencao(48));
            Assert.False(Consulta.ConsultaCausaDaManutencao(6999999));
        }
    }
}
