/*
 * Checks the library's helper functions with fixed inputs: hex and coordinate conversion, elapsed
 * time, text cleanup, XML node reading, decryption, enum listing, temperature ranges, alarm
 * mapping and per-company macro formatting. The hex and coordinate helpers are read back through
 * static fields right after the call. FusoHorarioTests changes the process-wide TZ variable, so it
 * sits in its own collection with parallelization disabled and restores the variable afterward.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    public class FuncaoTests
    {
        [Fact]
        public void ConverteHexadecimalEInteiroIdaEVolta()
        {
            // FF is 15·16+15 = 255; the reverse conversion gives lowercase "ff".
            Assert.Equal(255, Funcao.ConverteHexadecimalEmInteiro("FF"));
            Assert.Equal("ff", Funcao.ConverteInteiroEmHexadecimal("255"));
        }

        [Theory]
        [InlineData("FF", 255)]
        [InlineData("1A", 26)]
        [InlineData("1a", 26)]
        public void GetValorHexDecFloatLeCadaDigito(string hex, int esperado)
        {
            // The result is read from the static field pResultHexDec; "1a" and "1A" both give
            // 1·16+10 = 26, so digits are case-insensitive.
            Funcao.GetValorHexDecFloat(hex);
            Assert.Equal(esperado, Funcao.pResultHexDec);
        }

        [Theory]
        [InlineData(" 023 30 36.00S", -23.51)]
        [InlineData(" 023 30 36.00N", 23.51)]
        public void GetValorCoordFloatNegativaSulEOeste(string coordenada, double esperado)
        {
            // Degrees, minutes and seconds give 23 + 30/60 + 36/3600 = 23.51, negated for S; the
            // result lands in pResultCoord and is compared to 6 decimals.
            Funcao.GetValorCoordFloat(coordenada);
            Assert.Equal(esperado, Funcao.pResultCoord, 6);
        }

        [Fact]
        public void CoordenadaEmGrausEDistancia()
        {
            Assert.Equal(23.51, Funcao.ConverteCoordenadasDeGrauParaDouble(23, 30, 36), 6);
            // (0,0) to (0.3,0.4) are 0.5 apart on a 3-4-5 triangle; the test pins that distance at
            // 52992.
            Assert.Equal(52992, Funcao.CalcDistEntrePontos(0, 0, 0.3, 0.4), 6);
        }

        [Theory]
        [InlineData("DIAS", 1)]
        [InlineData("HORAS", 26)]
        [InlineData("MINUTOS", 1590)]
        public void CalculaTempoDaOTempoDecorridoNaUnidade(string unidade, int esperado)
        {
            DateTime anterior = new DateTime(2024, 3, 5, 8, 0, 0);
            // The later time goes first; 26.5 hours truncate to 1 day or 26 hours, while 26.5 × 60
            // = 1590 minutes.
            Assert.Equal(esperado, Funcao.CalculaTempo(anterior.AddHours(26.5), anterior, unidade));
        }

        [Theory]
        [InlineData("HORAS", 2, true)]
        [InlineData("MINUTOS", 240, false)]
        public void UltrapassouTempoLimite(string unidade, int limite, bool esperado)
        {
            DateTime inicio = new DateTime(2024, 3, 5, 8, 0, 0);
            // Three hours have passed: over a 2-hour limit, but 180 minutes is under 240.
            Assert.Equal(esperado, Funcao.ultrapassouTempoLimite(inicio.AddHours(3), inicio, unidade, limite));
        }

        [Fact]
        public void TextoSemAcentosESemCaracteresEspeciais()
        {
            // Diacritics are stripped and case is kept.
            Assert.Equal("Acao E otima", Funcao.RemoveAcentos("Ação É ótima"));
            // The default pattern drops '.', '*' and ','; the custom pattern lists '*' among the
            // kept characters, so only '.' and ',' go.
            Assert.Equal("Av Brasil 10", Funcao.EliminaCaracterEspecial("Av. Brasil*, 10"));
            Assert.Equal("Av Brasil* 10", Funcao.EliminaCaracterEspecial("Av. Brasil*, 10", @"(?i)[^0-9a-záéíóúàèìòùâêîôûãõç\s*]"));
        }

        [Fact]
        public void ValidaNodeXmlDaOTextoOuVazio()
        {
            XmlDocument xml = new XmlDocument();
            xml.LoadXml("<a><placa>ABC1234</placa></a>");
            Assert.Equal("ABC1234", Funcao.ValidaNodeXml(xml.DocumentElement["placa"]));
            // The XmlElement indexer gives null for a missing child, which ValidaNodeXml turns
            // into an empty string.
            Assert.Equal("", Funcao.ValidaNodeXml(xml.DocumentElement["peso"]));
        }

        [Fact]
        public void DecryptaTripleDes()
        {
            // Builds ciphertext that Decrypta must undo: 3DES in ECB mode with PKCS7 padding,
            // keyed by the MD5 hash of a UTF-8 passphrase, encoded as Base64; the accented text
            // checks UTF-8 decoding.
            var tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = new MD5CryptoServiceProvider().ComputeHash(Encoding.UTF8.GetBytes("CHAVE_DE_CRIPTOGRAFIA"));
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            byte[] claro = Encoding.UTF8.GetBytes("senha ção 123");
            string cifrado = Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(claro, 0, claro.Length));
            Assert.Equal("senha ção 123", Funcao.Decrypta(cifrado));
        }

        [Fact]
        public void ConverteEnumToList()
        {
            // Names come back in declaration order; a non-enum type argument throws
            // ArgumentException.
            Assert.Equal("MES,DIAS,HORAS,MINUTOS", string.Join(",", Funcao.ConverteEnumToList<Maskara.TipoCalculoCalandario>()));
            Assert.Throws<ArgumentException>(() => Funcao.ConverteEnumToList<int>());
        }

        [Fact]
        public void CalculaMilissegundosDesdeOAnoZero()
        {
            // The value moves with the clock, so it is bracketed by readings taken just before and
            // after the call.
            long antes = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            long agora = Funcao.CalculaMollesegundosComBaseNoAnoZero();
            Assert.InRange(agora, antes, DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
        }

        /// <summary>
        /// With bounds 0 and 10, 5 is valid and 10 is not. With both bounds -999 the range follows
        /// the company: for 164048, 27 passes and 28 fails; for 10, 79 passes and -50 fails.
        /// </summary>
        [Theory]
        [InlineData(10, 5, 0, 10, true)]
        [InlineData(10, 10, 0, 10, false)]
        [InlineData(164048, 27, -999, -999, true)]
        [InlineData(164048, 28, -999, -999, false)]
        [InlineData(10, 79, -999, -999, true)]
        [InlineData(10, -50, -999, -999, false)]
        public void TemperaturaEValidaPorFaixa(int empresa, int temperatura, int minimo, int maximo, bool esperado)
        {
            Assert.Equal(esperado, Funcao.TemperaturaEValida(empresa, temperatura, minimo, maximo));
        }

        /// <summary>
        /// Matching ignores case and accents, as "Botão de PÂNICO" and "sensor bau aberto" show;
        /// text with no match gives 0 in both fields.
        /// </summary>
        [Theory]
        [InlineData("Botão de PÂNICO", 2, 5)]
        [InlineData("sensor bau aberto", 6, 0)]
        [InlineData("Painel violado", 904, 13)]
        [InlineData("Jammer detectado", 1016, 0)]
        [InlineData("Porta aberta", 0, 0)]
        public void MudaAlarmesParaAlertas(string alarme, int naoConformidade, int manutencao)
        {
            Maskara.Alertas alerta = Funcao.MudaAlarmesParaAlertas(alarme);
            Assert.Equal(naoConformidade, alerta.tipoNaoConformidade);
            Assert.Equal(manutencao, alerta.itemManutencao);
        }

        /// <summary>
        /// An unknown code gives an empty reason.
        /// </summary>
        [Theory]
        [InlineData(3504301, "Rastreador Duplicado")]
        [InlineData(3504308, "Rejeitado pela Tecnologia (Erro inesperado)")]
        [InlineData(0, "")]
        public void MotivosDosErrosNoEnvioDeComandos(int codigo, string motivo)
        {
            Assert.Equal(motivo, Maskara.ErrosNoEnvioDeComandos.Motivos(codigo));
        }

        /// <summary>
        /// Each row is one company's format: original text, mask, optional layout and marker, then
        /// the expected message and pipe-joined field list. For 696234 and 0 the "5" and "1" passed
        /// below appear as macro number and version; a mask that does not fit 696234 gives one
        /// error text in both outputs; company 999 gives an empty message and leaves the original
        /// unchanged.
        /// </summary>
        [Theory]
        [InlineData(164048, "_ABC1234_500_", "Placa: c1# Peso: c2#", null, null, "Placa: ABC1234 Peso: 500", "|ABC1234|500|")]
        [InlineData(37206, "ABC1234500", "Placa c1# Peso c2#", "7|3", "#", "Placa ABC1234 Peso 500", "|ABC1234|500|")]
        [InlineData(696234, "ABC1234_0830", "Placa:_00010 Hora:_000HR", null, null, "Macro 5 Versao 1\nPlaca:ABC1234 Hora:08:30", "|ABC1234|08:30|")]
        [InlineData(696234, "ABC1234", "Placa: C1#", null, null, "Macro Autotrac com caracteres inválidos", "Macro Autotrac com caracteres inválidos")]
        [InlineData(17803, "Placa:ABC1234 Peso:500", "Placa:|Peso:|", null, null, "Placa:ABC1234 Peso:500", "|ABC1234|500|")]
        [InlineData(580314, "[ABC1234][500]", "Placa c1# Peso c2#", null, "#", "Placa [ABC1234] Peso [500", "|ABC1234|500|")]
        [InlineData(75657, "[ABC1234][500]", "Placa c1# Peso c2#", null, "#", "Placa #ABC1234] Peso #500", "|ABC1234|500|")]
        [InlineData(1093381, "ABC1234_500", "Placa:# Peso:#", null, null, "Placa:ABC1234 Peso:500", "| ABC1234| 500|")]
        [InlineData(2132281, "ABC1234_500", "Placa c1# Peso c2#", null, null, "Placa ABC1234 Peso 500", "|ABC1234|500|")]
        [InlineData(0, "_ABC1234_500", "00001Placa: _00002 Peso: _", null, null, "Macro 5Versão 1  Placa: ABC1234 Peso: 500", "_ABC1234_500")]
        [InlineData(999, "ABC1234_500", "Placa c1# Peso c2#", null, null, "", "ABC1234_500")]
        public void FormataMacroPorEmpresa(int empresa, string original, string mascara, string layout, string marcador, string msg, string msgOriginal)
        {
            Funcao.DecodMacro macro = Funcao.FormataMacro(empresa, "5", "1", original, mascara, layout, marcador);
            Assert.Equal(msg, macro.msgMacro);
            Assert.Equal(msgOriginal, macro.msgMacroOriginal);
        }

        /// <summary>
        /// For 37206 the values between "@" and "#" become "|ABC1234|500|" and the message stays as
        /// passed; for 10 with an empty end marker the message itself becomes "|Placa|Peso|" and
        /// msgMacroOriginal stays null.
        /// </summary>
        [Theory]
        [InlineData(37206, "@", "#", "Placa @ABC1234# Peso @500#", "msg", "|ABC1234|500|")]
        [InlineData(10, "#", "", "#Placa_10#Peso_5", "|Placa|Peso|", null)]
        public void FormataMacroSimples(int empresa, string inicio, string fim, string mascara, string msg, string msgOriginal)
        {
            Funcao.DecodMacro macro = Funcao.FormataMacroSimples(empresa, "msg", mascara, inicio, fim);
            Assert.Equal(msg, macro.msgMacro);
            Assert.Equal(msgOriginal, macro.msgMacroOriginal);
        }
    }

    /// <summary>
    /// TZ is process-wide, so this collection runs with no other test alongside it.
    /// </summary>
    [CollectionDefinition("FusoHorario", DisableParallelization = true)]
    public class FusoHorarioCollection { }

    [Collection("FusoHorario")]
    public class FusoHorarioTests
    {
        [Fact]
        public void FusoHorarioBrasilEUniversal()
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/Sao_Paulo");
            // ClearCachedData makes TimeZoneInfo read the local zone again after TZ changes.
            TimeZoneInfo.ClearCachedData();
            try
            {
                DateTime utc = new DateTime(2024, 3, 5, 15, 0, 0, DateTimeKind.Utc);
                // São Paulo is UTC−3 on that date, so 15:00 UTC becomes 12:00 local, and
                // FusoHorarioUniversal maps 12:00 local back to the same instant.
                Assert.Equal(new DateTime(2024, 3, 5, 12, 0, 0), Funcao.FusoHorarioBrasil(utc));
                Assert.Equal(utc, Funcao.FusoHorarioUniversal(new DateTime(2024, 3, 5, 12, 0, 0, DateTimeKind.Local)));
            }
            finally
            {
                // Puts back the previous TZ, even when it was null, and clears the cache again so
                // later code sees the original zone.
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
