/*
 * Shared constants, numeric code tables and plain data-holder classes for a vehicle-tracking
 * integration, all nested in the static class Maskara and reached as Maskara.Name. The code covers
 * command and error codes, status scales, accessory and alarm numbers, and record shapes for
 * positions, events, messages, temperatures, commands, trips and e-mail.
 * ErrosNoEnvioDeComandos.Motivos, which turns an error code into a message, and Arquivo.Dispose
 * are the only methods. Values declared const are copied into every assembly that reads them at
 * compile time, so changing one needs those callers rebuilt. Values declared static int are read
 * at run time and can be reassigned by any code in the process.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace ClasseBiblioteca
{
    /// <summary>
    /// Static container, so it cannot be instantiated. Every nested type is public and is named
    /// through it, for example Maskara.StatusComando.Enviado.
    /// </summary>
    public static class Maskara
    {
        /// <summary>
        /// Regex pattern matching one character at a time that is not a digit, an ASCII letter, one
        /// of the listed accented Portuguese letters, whitespace or '*'. Inside the brackets '*' is
        /// a literal. (?i) makes the letters match in either case. For "Placa ABC-1234!" it matches
        /// only '-' and '!'.
        /// </summary>
        public const string Todos = @"(?i)[^0-9a-záéíóúàèìòùâêîôûãõç\s*]";
        /// <summary>
        /// Matches each run of one or more characters outside ASCII letters and digits, so accented
        /// letters and spaces match too. For "São Paulo - SP" there are three matches: "ã", " " and
        /// " - ".
        /// </summary>
        public const string Parcial = @"(?i)[^0-9a-zA-Z]+";
        /// <summary>
        /// A compile-time constant, unlike TipoTemperatura.Invalida, which is a mutable static
        /// field holding a different number. A comparison against one of them does not catch the
        /// other.
        /// </summary>
        public const int semTemperatura = 100000;

        /// <summary>
        /// This table and the similar ones below use public static int fields, not const. They
        /// cannot be used as switch case labels, and an assignment anywhere changes them for the
        /// whole process.
        /// </summary>
        public static class TipoSituacaoViagem
        {
            public static int AIniciar = 0;
            public static int EmAndamento = 1;
            public static int Concluida = 2;
            public static int Cancelada = 3;
        }

        /// <summary>
        /// Desativado 0 and Ativado 1 are the on/off values that SituacaoDeSensoresEAtuadores
        /// avoids with its -1 default.
        /// </summary>
        public static class TipoStatuSensorAtuador
        {
            public static int Desativado = 0;
            public static int Ativado = 1;
        }

        /// <summary>
        /// Four consecutive codes from 0 to 3.
        /// </summary>
        public static class TipoDeTratamentoSupervisor
        {
            public static int Normal = 0;
            public static int TratamentoPeloSupervisor = 1;
            public static int TratamentoPeloGRS = 2;
            public static int Sinistro = 3;
        }
        /// <summary>
        /// A two-state scale, with EmAndamento at 0 and Lido at 1.
        /// </summary>
        public static class SituacaoDoRegistroSupervisor
        {
            public static int EmAndamento = 0;
            public static int Lido = 1;
        }
        /// <summary>
        /// The codes jump from Novo 0 to Baixado 10 with nothing in between, so an ordering test
        /// such as value &gt; Novo treats only Baixado as past Novo.
        /// </summary>
        public static class TipoSituacaoDoAlerta
        {
            public static int Novo = 0;
            public static int Baixado = 10;
        }

        /// <summary>
        /// SensorBau and SensorBauTraseiro share the value 10, so code that maps a number back to a
        /// name cannot tell which of them was meant.
        /// </summary>
        public static class TipoCausaDaManutencao
        {
            public static int BotaoPanico = 5;
            public static int SensorEngateDesengate = 8;
            public static int PainelViolado = 13;
            public static int PerdaDeBateria = 46;
            public static int ViolacaoDeAntena = 48;
            public static int SensorBauLateral = 45;
            public static int SensorBauTraseiro = 10;
            public static int SensorBau = 10;
            public static int TravaBau = 44;
            public static int SensorPorta = 11;
            public static int SensorPortaCarona = 7;
            public static int SensorPortaMotorista = 12;
            public static int Sirene = 3;
            public static int TecladoDesconectado = 49;
        }

        /// <summary>
        /// Besides Desligado 0 and Ligado 1, a third value, Indefinido 2, exists, so a test against
        /// Ligado alone treats an undefined ignition state the same as switched off.
        /// </summary>
        public static class TipoStatusDeIgnicao
        {
            public static int Desligado = 0;
            public static int Ligado = 1;
            public static int Indefinido = 2;
        }

        /// <summary>
        /// Desconhecido is 0, the default of an unset int, so a field that was never assigned reads
        /// as an unknown communication type.
        /// </summary>
        public static class TipoDeComunicacao
        {
            public static int Desconhecido = 0;
            public static int GpsMemoria = 1;
            public static int GpsAtual = 2;
            public static int Satelital = 3;
        }

        /// <summary>
        /// Mixes two scales in one class: one-letter direction strings (Envio "E", Recebimento "R")
        /// and int message kinds. The kind Macro is 1 here, while TiposComando.Macro is 2.
        /// </summary>
        public static class TiposMensagen
        {
            public static string Envio = "E";
            public static string Recebimento = "R";

            public static int Livre = 0;
            public static int Macro = 1;
            public static int Evento = 2;
        }

        /// <summary>
        /// Seven consecutive codes from Padrao 0 to Telemetria 6.
        /// </summary>
        public static class TiposEvento
        {
            public static int Padrao = 0;
            public static int Sequeinciado = 1;
            public static int Sensor = 2;
            public static int Atuador = 3;
            public static int Excecao = 4;
            public static int SolicitacaoAutorizacao = 5;
            public static int Telemetria = 6;
        }

        /// <summary>
        /// Command codes sent for the Elvilor base. Most are const, but InicioAvisoEmbarque and
        /// FinalizaAvisoEmbarque are static int, so they cannot be used as case labels next to the
        /// others.
        /// </summary>
        public static class ComandosElvilor
        {
            public const int POSADI = 1;
            public const int LigarSirene = 4;
            public const int DesligarSirene = 5;
            public const int BloquearVeiculo = 6;
            public const int DesbloquearVeiculo = 7;
            public const int TravaCarreta_Desligar = 10;
            public const int LeituraSensorTempertura = 13;
            public const int ProibeDesengateCarreta = 24;
            public const int PermiteDesengateCarreta = 25;
            public const int Aciona_Trava5Roda = 26;
            public const int Libera_Trava5Roda = 27;
            public const int AutorizaPortaMotorista = 76;
            public const int AutorizaPortaCarona = 77;
            public const int AutorizaPortas = 279;
            public const int ProibePortas = 280;
            public const int ProibePortaMotorista = 78;
            public const int ProibePortaCarona = 79;
            public const int ProibeCarona = 47;
            public const int Trava_BauTraseiro = 307;
            public const int Trava_BauLateral = 171;
            public const int Destrava_BauTraseiro = 309;
            public const int Destrava_BauLateral = 195;
            public const int Trava_Bau = 31;
            public const int Destrava_Bau = 32;
            public const int Reset_Alarme = 33;
            public const int AutorizaDesengateCarreta = 125;
            public const int DeslcararCabine = 127;
            public const int LacrarCabine = 127;
            public const int LacrarMotor = 371;
            public const int DeslacrarMotor = 372;
            public const int LacrarBau = 10666;
            public const int Desativar = 131;
            public const int AtivarModoInterativo = 132;
            public const int AtivaModoRastreado = 133;
            public const int EnviarBip = 162;
            public const int CadastraAvisoDeEmbrque = 10636;
            public const int AssociaAlvos = 10000;
            public const int TransmiteAlvos = 10001;
            public const int AssociaOperacao = 10021;
            public const int TransmiteOperacao = 10022;
            public const int ExcluiAlvos = 10009;
            public const int AutorizarChegada = 122;
            public const int ConfigurarFP = 10751;
            public const int InibirApagarFP = 10752;
            public const int LiberarPF = 10753;
            /// <summary>
            /// The satellite-interval codes do not rise with the minutes (5 min is 319, 10 min 326,
            /// 15 min 318, 30 min 323), so the code for an interval cannot be computed from its
            /// length and must be picked by name.
            /// </summary>
            public const int AlteraTempoSatelite_15_MIN = 318;
            public const int AlteraTempoSatelite_5_MIN = 319;
            public const int AlteraTempoSatelite_30_MIN = 323;
            public const int AlteraTempoSatelite_45_MIN = 324;
            public const int AlteraTempoSatelite_60_MIN = 325;
            public const int AlteraTempoSatelite_10_MIN = 326;
            public const int LimpaGrupoMacros = 354;
            /// <summary>
            /// From 10456 to 10479 each even code switches a feature on, locks it or enables it,
            /// and the next odd code reverses it. For example 10460 locks the rear door and 10461
            /// unlocks it. 10466 and 10467 are not used. 10736 and 10737 below follow the same
            /// even/odd pairing.
            /// </summary>
            public const int ModoSeguroLigaSirene = 10456;
            public const int ModoSeguroDesligaSirene = 10457;
            public const int ModoSeguroLigaBuzzer = 10458;
            public const int ModoSeguroDesligaBuzzer = 10459;
            public const int ModoSeguroTravaPortaBauTraseiro = 10460;
            public const int ModoSeguroDestravaPortaBauTraseiro = 10461;
            public const int ModoSeguroTravaPortaBauLateral = 10462;
            public const int ModoSeguroDestravaPortaBauLateral = 10463;
            public const int ModoSeguroAtivarTrava5Roda = 10464;
            public const int ModoSeguroDesativaTrava5Roda = 10465;
            public const int ModoSeguroHabilitaSensorBauLateral = 10468;
            public const int ModoSeguroDesabSensorBauLateral = 10469;
            public const int ModoSeguroHabilitaSensorBauTraseiro = 10470;
            public const int ModoSeguroDesabSensorBauTraseiro = 10471;
            public const int ModoSeguroHabilitaSensorDesengate = 10472;
            public const int ModoSeguroDesabSensorEngate = 10473;
            public const int ModoSeguroHabSensorPortaMotorista = 10474;
            public const int ModoSeguroDesabSensorPortaMotorista = 10475;
            public const int ModoSeguroHabSensorPortaCarona = 10476;
            public const int ModoSeguroDesabSensorPortaCarona = 10477;
            public const int ModoSeguroAtivarViolacaoPainel = 10478;
            public const int ModoSeguroDesativarViolacaoPainel = 10479;
            public const int ModoSeguroBloquerVeiculo = 10736;
            public const int ModoSeguroDesbloquerVeiculo = 10737;
            public static int InicioAvisoEmbarque = 10151;
            public static int FinalizaAvisoEmbarque = 10643;
        }

        /// <summary>
        /// Eight consecutive error codes from 3504301 to 3504308. Motivos turns each of them into
        /// readable text.
        /// </summary>
        public static class ErrosNoEnvioDeComandos
        {
            public static int RastreadorDuplicado = 3504301;
            public static int RastreadorInvalido = 3504302;
            public static int NaoAssociado  = 3504303;
            public static int ExpirouTempoEnvio = 3504304;
            public static int ExpirouTempoConfirma = 3504305;
            public static int ComandoJaEnviado = 3504306;
            public static int SemRespostaIntegracao = 3504307;
            public static int RejeitadoNaTecnologia = 3504308;

            /// <summary>
            /// Returns the Portuguese description for one of this class's error codes. It checks
            /// the code against each field in turn and stops at the first equal one.
            /// </summary>
            public static string Motivos(int pCodErro)
            {
                // Starts empty, so a code that matches no branch returns an empty string rather
                // than null or an exception.
                string vMotivo = string.Empty;
                // The fields are read at call time, so if one of them has been reassigned the text
                // follows the new number. For example, Motivos(3504305) returns the sentence about
                // 60 minutes. That figure is written into the text and does not follow
                // ConfiguracaoDoComando.TempoPadraoDeConfirmacao.
                if(pCodErro == ErrosNoEnvioDeComandos.RastreadorDuplicado)
                    vMotivo = "Rastreador Duplicado";
                else if (pCodErro == ErrosNoEnvioDeComandos.RastreadorInvalido)
                    vMotivo = "Rastreador Inválido";
                else if (pCodErro == ErrosNoEnvioDeComandos.NaoAssociado)
                    vMotivo = "Comando não associado a tecnologia";
                else if (pCodErro == ErrosNoEnvioDeComandos.ExpirouTempoEnvio)
                    vMotivo = "Ultrapassou o tempo de envio de comando";                
                else if(pCodErro == ErrosNoEnvioDeComandos.ExpirouTempoConfirma)
                    vMotivo = "Não houve confirmação do comando no tempo estimado de 60 minutos";
                else if(pCodErro == ErrosNoEnvioDeComandos.ComandoJaEnviado)
                    vMotivo = "O sensor/atuador já está com o status do comando enviado veículo";
                else if(pCodErro == ErrosNoEnvioDeComandos.SemRespostaIntegracao)
                    vMotivo = "Ao enviar o comando não houve retorno da integração";
                else if(pCodErro == ErrosNoEnvioDeComandos.RejeitadoNaTecnologia)
                    vMotivo = "Rejeitado pela Tecnologia (Erro inesperado)";

                // For 0, a negative number or 3504309 the result is string.Empty. Callers that
                // display it should expect a blank.
                return vMotivo;
            }

        }

        /// <summary>
        /// Six consecutive states from Pendente 0 to Excluido 5. The default 0 of an unset int
        /// reads as Pendente.
        /// </summary>
        public static class TipoSituacaoTesteTemperatura
        {
            public static int Pendente = 0;
            public static int EmAndamento = 1;
            public static int Concluido = 2;
            public static int Erro = 3;
            public static int NaoRecebido = 4;
            public static int Excluido = 5;
        }

        public static class TipoTemperatura
        {
            /// <summary>
            /// A mutable static field, not const. It holds 100, unlike Maskara.semTemperatura.
            /// </summary>
            public static int Invalida = 100;
        }

        /// <summary>
        /// Flat snapshot of one vehicle's sensor and actuator states. Each state is an int flag
        /// followed by the DateTime of its last change. The members of EntidadeSatatusEventoVeiculo
        /// carry these field names in the same order.
        /// </summary>
        public class StatusEventoVeiculo
        {
            public int cdVeic;
            public string cdEnderRastr;
            public int CdEmpRastrea;
            /// <summary>
            /// Each fl field pairs with the dtAlt field after it. A dtAlt field that is never
            /// assigned stays at DateTime.MinValue, which marks a state with no recorded change.
            /// </summary>
            public int flSensorIgnicao;
            public DateTime dtAltSensorIgnicao;
            public int flSensorPortas;
            public DateTime dtAltSensorPortas;
            public int flSensorPortaMotorista;
            public DateTime dtAltSensorPortaMotorista;
            public int flSensorPortaCarona;
            public DateTime dtAltSensorPortaCarona;
            public int flSensorBau;
            public DateTime dtAltSensorBau;
            public int flSensorBauTraseiro;
            public DateTime dtAltSensorBauTraseiro;
            public int flSensorBauLateral;
            public DateTime dtAltSensorBauLateral;
            public int flSensorSirene;
            public DateTime dtAltSirene;
            public int flSensorPanico;
            public DateTime dtAltPanico;
            public int flSensorJammer;
            public DateTime dtAltJammer;
            public int flSensorPainelViolado;
            public DateTime dtAltPainel;
            public int flSensorBateria;
            public DateTime dtAltBateria;
            public int flSensorEngate;
            public DateTime dtAltSensorEngate;
            public int flSensorTrava5Roda;
            public DateTime dtAltSensor5Roda;
            public int flSensorBloqueio;
            public DateTime dtAltBloqueio;
            /// <summary>
            /// The actuator pairs start here and mirror a subset of the sensor pairs above: doors,
            /// trunk, coupling and fifth-wheel lock, but not ignition, siren, panic, jammer, panel,
            /// battery or blocking.
            /// </summary>
            public int flAtuadorPortas;
            public DateTime dtAltAtuadorPortas;
            public int flAtuadorPortaMotorista;
            public DateTime dtAltAtuadorPortaMotorista;
            public int flAtuadorPortaCarona;
            public DateTime dtAltAtuadorPortaCarona;
            public int flAtuadorBau;
            public DateTime dtAltAtuadorBau;
            public int flAtuadorBauTraseiro;
            public DateTime dtAltAtuadorBauTraseiro;
            public int flAtuadorBauLateral;
            public DateTime dtAltAtuadorBauLateral;
            public int flAtuadorEngate;
            public DateTime dtAltAtuadorEngate;
            public int flAtuadorTrava5Roda;
            public DateTime dtAltAtuador5Roda;
            /// <summary>
            /// Record-level creation and change times, separate from the per-sensor dates above.
            /// </summary>
            public DateTime dtIncl;
            public DateTime dtAlter;
        }

        /// <summary>
        /// One position record received for a tracker. Coordinates and speed are decimal, while
        /// TelemetriaDoVeiculo holds coordinates as double, so moving a value between the two needs
        /// an explicit cast.
        /// </summary>
        public class ListaPosicoes
        {
            public int codigoEmpRastrea;
            /// <summary>
            /// A long, so sequence numbers beyond int.MaxValue (2,147,483,647) fit here.
            /// ParamEmpRastrea keeps its idSeq counters as int.
            /// </summary>
            public long IdSequencial;
            public string numeroRastreador;
            public decimal valorLatitude;
            public decimal valorLongitude;
            /// <summary>
            /// Three separate times: when the record was included, when the position was taken and
            /// when it was received. They can differ.
            /// </summary>
            public DateTime dataInclusao;
            public DateTime dataPosicao;
            public DateTime dataRecebimento;
            public int situacaoPosicao;
            public int statusIgnicao;
            public decimal valorVelocidade;
            public int tipoPosicao;
            public int tempoPosicao;
            public string numeroContaEmpRastrea;
            public int codigoVeiculoSighra;
        }

        /// <summary>
        /// A message or macro record. The plain text and the original text are kept in two fields,
        /// and the macro number and version are strings, not ints.
        /// </summary>
        public class ListaMacrosEMensagens
        {
            public int codigoEmpRastrea;
            public long IdSequencial;
            public string numeroRastreador;
            public DateTime dataPosicao;
            public DateTime dataCriacao;
            public DateTime dataRecebimento;
            public string descricaoMensagem;
            public string descricaoMensagemOriginal;
            public string numeroMacro;
            public string versaoMacro;
            /// <summary>
            /// Ignition status as an int, to be read against the TipoStatusDeIgnicao scale (0, 1 or
            /// 2).
            /// </summary>
            public int statusIginicao;
            public decimal valorLatitude;
            public decimal valorLongitude;
            public string numeroContaEmpRastrea;
        }
        /// <summary>
        /// An event record. codigoEvento is a string, while the Eventos and TiposEvento tables hold
        /// ints, so a comparison needs a conversion first.
        /// </summary>
        public class ListaEventos
        {
            public int codigoEmpRastrea;
            public long IdSequencial;
            public string numeroRastreador;
            public DateTime dataPosicao;
            public DateTime dataCriacao;
            public DateTime dataRecebimento;
            public string codigoEvento;
            public string descricaoEvento;
            public decimal valorLatitude;
            public decimal valorLongitude;
            public string numeroContaEmpRastrea;
        }
        
        /// <summary>
        /// Up to six temperature readings per record as decimal. The Temperatura class holds the
        /// same six as double.
        /// </summary>
        public class ListaTemperatura
        {
            public int codigoEmpRastrea;
            public long IdSequencial;
            public string numeroRastreador;
            public DateTime dataPosicao;
            public DateTime dataCriacao;
            public DateTime dataRecebimento;
            public decimal valorTemperatura1;
            public decimal valorTemperatura2;
            public decimal valorTemperatura3;
            public decimal valorTemperatura4;
            public decimal valorTemperatura5;
            public decimal valorTemperatura6;
            public string numeroContaEmpRastrea;
            public int codigoGRMN;
        }

        /// <summary>
        /// One sent command. statusComando is an int on the StatusComando scale. dataConfirmacao
        /// stays at DateTime.MinValue until it is assigned.
        /// </summary>
        public class ListaComandosEnviado
        {
            public int codigoEmpRastreamento;
            public int codigoMonitoracao;
            public int codigoViagem;
            public int codigoComando;
            public string numeroRastreador;
            public string comandoNaTecnologia;
            public DateTime dataEnvio;
            public DateTime dataConfirmacao;
            public string descricaoComando;
            public int statusComando;
            public int idEnvio;
            public int idComandoVeiculo;
        }
        /// <summary>
        /// Identifies one process and cycle plus up to five nested routine levels. Levels that are
        /// not used stay at 0.
        /// </summary>
        public class CicloDetalhado
        {
            public int codigoProcesso;
            public int codigoCiclo;
            public int codigoRotinaNivel1;
            public int codigoRotinaNivel2;
            public int codigoRotinaNivel3;
            public int codigoRotinaNivel4;
            public int codigoRotinaNivel5;
        }
        /// <summary>
        /// A command queued for a vehicle. It holds the command both as the int codigoComando and
        /// as the technology's string code codigoComandoTecnologia, along with trip, vehicle and
        /// tracker keys.
        /// </summary>
        public class Comandos
        {
            public int idComandoVeiculo;
            public int codigoEmpRastrea;
            public int codigoCliente;
            public int codigoMonitoracao;
            public int codigoViagem;
            public int codigoVeiculo;
            public string codigoRastreador;
            public string numeroPlaca;
            public string numeroContaEmpRastrea;
            public int codigoComando;
            public string descricaoComando;
            public string codigoComandoTecnologia;
            public string descricaoComandoBIN;
            public string numeroMacro;
            public string nivelSeguranca;
            public int tipoComando;
            public DateTime dataComando;
            public DateTime dataEnvio;
            public int codigoEventoAcao;
            /// <summary>
            /// Kept as text, unlike the DateTime fields dataComando and dataEnvio, so reading it as
            /// a date needs a parse.
            /// </summary>
            public string dataEventoAcao;
            public int situacaoDaViagem;
            public int veiculoParado;
            public int situacaoComando;
            public int IdExterno;
            public int IdEnvio;
            public int codigoUsuario;
            /// <summary>
            /// An int flag paired with valorTempoExpiracao. ConfiguracaoDoComando gives 1 and 0 for
            /// the flag and 10 minutes as the default time.
            /// </summary>
            public int expiraPorTempo;
            public int valorTempoExpiracao;
            public string cdModeloEquip;
        }

        /// <summary>
        /// Initial states of six sensors and actuators. Each starts at -1 rather than the int
        /// default of 0.
        /// </summary>
        public class SituacaoDeSensoresEAtuadores
        {
            /// <summary>
            /// -1 lies outside the 0 and 1 of TipoStatuSensorAtuador, so a field still at -1 has
            /// not been set since the object was created.
            /// </summary>
            public int flSitBau = -1;
            public int flSitBloqueio = -1;
            public int flSitDesengate = -1;
            public int flSitSireneLed = -1;
            public int flSit5Roda = -1;
            public int flAlerta = -1;
        }
        /// <summary>
        /// A route code and its description, the same route code that DadosParaEnvioDeEmail and
        /// Viagem carry as codigoRota.
        /// </summary>
        public class dadosDaRota
        {
            public int codigoRota;
            public string descricaoDaRota;
        }

        /// <summary>
        /// A non-static class holding only constants. The codes skip 4 and 6 to 9, so they cannot
        /// be used as a dense array index.
        /// </summary>
        public class SituacaoDoVeiculo
        {
            public const int Parado = 1;
            public const int EmMovimento = 2;
            public const int ComReinicio = 3;
            public const int EmManutencao = 5;
            public const int ComViagemFinalizadaCancelada = 10;
        }

        /// <summary>
        /// Holds the previous and the last position with their dates, so a caller can compare the
        /// two. Speed is an int here, while ListaPosicoes holds it as decimal.
        /// </summary>
        public class TelemetriaDoVeiculo
        {
            public DateTime dataPosicaoAnterior;
            public double valorLatiturdeAnterior;
            public double valorLongitudeAnterior;
            public DateTime dataUlimatPosicao;
            public double valorUltimaLatiturde;
            public double valorUltimaLongitude;
            public int valorVelocidade;
            public int statusIgnicao;
            public double valorTemperatura1;
            public double valorTemperatura2;
            public double valorTemperatura3;
            public string situacaoDeManutencao;
        }

        /// <summary>
        /// A single restriction code. The class is non-static but holds only a const.
        /// </summary>
        public class Restricao
        {
            public const int VerificaVeiculoParado = 1;
        }

        /// <summary>
        /// Text fields for building a notice e-mail. enviaNaoConformidade is an int flag, and
        /// emailNaoConformidade and email hold separate addresses.
        /// </summary>
        public class DadosParaEnvioDeEmail
        {
            public string nomeEmpRastrea;
            public string codigoRastreador;
            public int codigoVeiculo;
            public string numeroPlacaCavalo;
            public string numeroPlacaCarreta;
            public string nomeCliente;
            public int codigoMotorista1;
            public string nomeMotorista;
            public int codigoTransportadora;
            public string nomeTrasportadora;
            public string numeroFrota;
            public string nomeCidadeOrigem;
            public string nomeCidadeDestino;
            public int enviaNaoConformidade;
            public int codigoRota;
            public string emailNaoConformidade;
            public string email;
        }

        /// <summary>
        /// Every field is a string, including tipoMacro, while TiposMensagen.Macro is an int, so
        /// the two are not directly comparable.
        /// </summary>
        public class Macros
        {
            public string numeroContaEmpRastrea;
            public string numeroSequencia;
            public string numeroMacro;
            public string descricaoMacro;
            public string descricaoLayout;
            public string descricaoMascara;
            public string tipoMacro;
        }

        /// <summary>
        /// Per-trip extras. processaTemperatura is an int flag and dataUltimoProcessoTemperatura
        /// records the last temperature run.
        /// </summary>
        public class ComplementoDaViagem
        {
            public int codigoViagem;
            public int processaTemperatura;
            public DateTime dataInclusao;
            public DateTime dataUltimoProcessoTemperatura;
            public int codigoPas;
        }

        /// <summary>
        /// Pairs a technology accessory type with the matching Elvilor accessory type, both as int
        /// codes.
        /// </summary>
        public class AcessorioTecnologia
        {
            public int tipoAcessorioTecnologia;
            public int tipoAcessorioElvilor;
        }

        /// <summary>
        /// A vehicle can carry two trackers. codigoEmpRastrea2, codigoRastreador2 and
        /// numeroContaEmpRastr2 hold the second one and default to 0 or null when absent.
        /// </summary>
        public class Veiculo
        {
            public int codigoVeiculo;
            public int codigoEmpRastrea;
            public int codigoEmpRastrea2;
            public string codigoRastreador;
            public string codigoRastreador2;
            public string numeroPlaca;
            public string nivelSeguraca;
            public string numeroContaEmpRastr;
            public string numeroContaEmpRastr2;
            public string versaoFirmware;
            public string descricaoServidor;
            public string modeloRastreador;
            public int iniciouViagem;
            /// <summary>
            /// These four flags are strings, while TipoDeEquipamento holds ints 0 and 1, so
            /// comparing them needs a conversion first.
            /// </summary>
            public string permiteIE;
            public string possuiIE;
            public string antenaGPRS;
            public string antenaSatelital;
            public string permiteEnviarComando;
        }

        /// <summary>
        /// Primary and secondary tracker identifiers as text. Either can be null when not assigned.
        /// </summary>
        public class Rastreadores
        {
            public string rastreadorPrimario;
            public string rastreadorSegundario;
        }

        /// <summary>
        /// An alarm's non-conformity type, its description and a maintenance item, as two int codes
        /// and a string.
        /// </summary>
        public class Alertas
        {
            public int tipoNaoConformidade;
            public string descricaoAlarme;
            public int itemManutencao;
        }

        /// <summary>
        /// Note the direction: 0 means with a temperature sensor and 1 means without, so an unset
        /// int field reads as "with sensor".
        /// </summary>
        public static class TipoCarroceria
        {
            public static int comSensorTemperatura = 0;
            public static int semSensorTemperatura = 1;
        }

        /// <summary>
        /// Readings as double, unlike ListaTemperatura, which uses decimal. Converting between them
        /// needs an explicit cast and can round.
        /// </summary>
        public class Temperatura
        {
            public int IdRegistro;
            public int codigoEmpRastrea;
            public string codigoRastreador;
            public DateTime dataPosicao;
            public DateTime dataTemperatura;
            public double valorTemperatura1;
            public double valorTemperatura2;
            public double valorTemperatura3;
            public double valorTemperatura4;
            public double valorTemperatura5;
            public double valorTemperatura6;
        }

        /// <summary>
        /// A test number together with the list of results it returned.
        /// </summary>
        public class TesteTemperatura
        {
            public int numeroDeTeste;
            /// <summary>
            /// Not initialised, so it is null until assigned, and calling Add on a new instance
            /// throws.
            /// </summary>
            public List<int> retornoTeste;
        }

        /// <summary>
        /// A trip with planned and actual start and end times. Actual dates left unassigned stay at
        /// DateTime.MinValue.
        /// </summary>
        public class Viagem
        {
            public int codigoMonitoracao;
            public int codigoViagem;
            public int codigoCliente;
            public string numeroRastreador;
            public string numeroPlacaCavalo;
            public int codigoVeiculo;
            public int codigoEmpRastrea;
            public int codigoRota;
            public string numeroCPFMotorista1;
            public string numeroCPFMotorista2;
            /// <summary>
            /// Trip state as an int, to be read against the TipoSituacaoViagem scale (0 to 3).
            /// </summary>
            public int situacao;
            public DateTime dataPrevisaoInicio;
            public DateTime dataPrevisaoFim;
            public DateTime dataInicio;
            public DateTime dataFim;
            public int codigoGerRiscoCli;
        }

        /// <summary>
        /// A target location in which every field, coordinates included, is a string.
        /// </summary>
        public class Alvos
        {
            public string latitude;
            public string longitude;
            public string nomealvo;
            public string ruaavenida;
            public string bairro;
            public string cidade;
            public string uf;
            public string numero;
            public string cep;
            public string fone1;
            public string fone2;
            public string fax;
        }

        /// <summary>
        /// Every field is text, including codigoViagem and the coordinates. Any numeric use must
        /// parse them, and the decimal separator then depends on the culture used for parsing.
        /// </summary>
        public class AlvosDoCliente
        {
            public string codigoViagem;
            public string numeroSequencia;
            public string nomeAlvo;
            public string rua;
            public string numeroRua;
            public string bairro;
            public string valorLatitude;
            public string valorLongitude;
            public string origem;
            public string situacao;
            public string tipoAlvo;
            public string codigoApoio;
            public string codigoDocumento;
            public string codigoAlvoEmbarcado;
        }
        /// <summary>
        /// Per-company bookkeeping for the request sequences. The six data kinds each have an int
        /// idSeq counter and a string dataSeq date in the same order, and the dates are not parsed
        /// here.
        /// </summary>
        public class ParamEmpRastrea
        {
            public int Id;
            public int codigoEmpRastrea;
            public int idSeqPosicao;
            public int idSeqTemperatura;
            public int idSeqEvento;
            public int idSeqMensagem;
            public int idSeqMacro;
            public int idSeqStatusComando;
            public string dataSeqPosicao;
            public string dataSeqTemperatura;
            public string dataSeqEvento;
            public string dataSeqMensagem;
            public string dataSeqMacro;
            public string dataSeqStatusComando;
            public string dataSeqAtualizacaoAcessorios;
            public string dataSeqLayoutMacro;
            public int idSeqRota;
            public string descricaoExecutavel;
            public int idSeqMensagemChat;
            public int idSeqDados;
            public int idSeqImportacao;
        }

        /// <summary>
        /// Unlike most classes here, it exposes auto-properties instead of public fields, which
        /// matters to tools that read properties only.
        /// </summary>
        public class VeiculoMonitoracao
        {
            public int codigoVeiculo { get; set; }
            public string codigoRastreador { get; set; }
            public int codigoMonitoracao { get; set; }
            public int codigoViagem { get; set; }
            public string numeroPlaca { get; set; }
        }

        /// <summary>
        /// Received e-mail fields as strings. DtRecebimento is text, not a DateTime.
        /// </summary>
        public class EmailRecebido
        {
            public string DsDe { get; set; }
            public string DsPara { get; set; }
            public string DsCC { get; set; }
            public string DsCCO { get; set; }
            public string DsAssunto { get; set; }
            public string DsCorpo { get; set; }
            public string DtRecebimento { get; set; }
        }

        /// <summary>
        /// A named file payload with its byte content and its ids, linked to an e-mail through
        /// IdEmail.
        /// </summary>
        public class Arquivo : IDisposable
        {
            public string DsNomeArquivo { get; set; }
            public byte[] Dados { get; set; }
            public int Id { get; set; }
            public int IdEmail { get; set; }

            /// <summary>
            /// Releases nothing itself. Dados stays referenced until the object becomes
            /// unreachable. Implementing IDisposable lets the object be used in a using block.
            /// </summary>
            public void Dispose()
            {
                // The class declares no finalizer, so this call only tells the garbage collector
                // to skip finalization for this object.
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Routine, exception text and process name for one integration log entry, all as strings.
        /// </summary>
        public class LogIntegracao
        {
            public string dsRotina;
            public string dsExcecao;
            public string dsProcesso;
        }

        /// <summary>
        /// Accessory type numbers as constants. They are not contiguous, so lookups must go by
        /// name, not by range.
        /// </summary>
        public static class Acessorios
        {
            public const int SensorPortaMotorista = 23;
            public const int SensorPortaCarona = 24;
            public const int SensorPortas = 7;
            public const int SensorEngDesengCarreta = 8;
            public const int SensorBauTraseiro = 25;
            public const int SensorBauLateral = 26;
            public const int SensorTemperatura = 29;
            public const int AtuadorBauTraseiro = 34;
            public const int AtuadorBauLateral = 35;
            public const int AtuadorBau = 9;
            public const int AtuadorTrav5Rodata = 3000;
            public const int SascarBloqueio = 234;
            public const int SascarAntenaSatelite = 7000;
            public const int AntenaSatelital = 3010;
            public const int TerminalConsoleSimples = 47;
            public const int TerminalConsoleAlfaNumerico = 19;
        }
        /// <summary>
        /// Alarm and non-conformity codes. Several names share a number, so code that maps a number
        /// back to a name gets only one of them, and two such names cannot both be case labels in
        /// one switch.
        /// </summary>
        public static class AlarmesNaoConformidades
        {
            public const int Generico = 1;
            public const int BotaoPanico = 2;
            public const int PosicaoAtraso = 3;
            public const int LedAcesso = 4;
            public const int SensorEngateDesengate = 5;
            /// <summary>
            /// SensorPortaBau, SensorPortaBauLateral and SensorPortaBauTraseiro all equal 6, so the
            /// three door alarms cannot be told apart by code.
            /// </summary>
            public const int SensorPortaBau = 6;
            public const int SensorPortaBauLateral = 6;
            public const int SensorPortaBauTraseiro = 6;
            public const int Falta_Ini_Viagem = 8;
            public const int Falta_Fim_Viagem = 9;
            public const int Atencao = 10;
            public const int Mov_Indevido = 15;
            public const int DesvioRota = 16;
            public const int OverPosicao = 17;
            public const int EntAreaRisco = 18;
            public const int SaiuAreaRisco = 19;
            public const int RotaSemTrecho = 20;
            public const int ParadaIndevida = 21;
            public const int ExpiradoTempoParada = 32;
            public const int MovAntesTempoPrevParada = 33;
            public const int ParadoSemBloqueio = 34;
            public const int ExpirPrazoInicioViag = 35;
            public const int ExpirPrazoFimViag = 36;
            public const int CheckPointAtraso = 24;
            public const int ComandoNaoEnviado = 37;
            /// <summary>
            /// 95 here, while Eventos.TransitoLento is 3061. Always qualify the name with its
            /// class.
            /// </summary>
            public const int TransitoLento = 95;
            public const int ViolacaoDeCabine = 115;
            public const int SensorPortaCarona = 1280;
            public const int SensorPortaMotorista = 283;
            public const int Senha_de_Coacao = 287;
            public const int DesvioRotaRetornando = 900;
            public const int EvtForaAlvo = 901;
            public const int ParadaNaoProgramada = 902;
            public const int ParadaSemReinicio = 903;
            public const int Painel_Violado = 904;
            public const int DesgarreComboio = 905;
            public const int ViagemIniciadaComboioNao = 906;
            public const int ComboioIniciadoViagemNao = 907;
            public const int VeiculoSemSinal = 908;
            public const int Comunicacao_Violada = 909;
            public const int Nivel_Seguranca = 1000;
            public const int PosicaoAtrasoBloq = 1001;
            public const int NovaColetaEntregaVinculada = 1012;
            public const int TempoParadaPA = 300;
            public const int HorarioNPermitidoPA = 302;
            public const int SensorDuplicado = 301;
            public const int NaoPossuiSensor = 301;
            public const int StatusDeAlerta = 329;
            public const int ExcedeuJornada = 340;
            public const int PossivelExtouroJornada = 344;
            public const int SemInteligEmb = 346;
            public const int PerdaBateria = 348;
            public const int PossivelJammer = 1016;
            public const int PerdaBateriaSegRastr = 1018;
            public const int ViolacaoCaboAntenaRS232 = 1026;
            public const int TecladoDesconectado = 1027;
            public const int ViolacaoDeAntena = 1029;
            public const int ViolacaoDaAntena = 1006;
            public const int CPFInfoNaoEPrincipal = 1031;
            public const int CPFInfoEInvalido = 1032;
            public const int CPFInfoNaoCadastrado = 1033;
            public const int CPFCadNaoVinculadoAE = 1034;
            public const int VeiculoNaoPossueDireitoEnvioCMD = 1090;
            public const int EmbarqueDeMacros = 1096;
            public const int LimpaRepositorio = 1097;
            public const int LimpaGrupoDeMacros = 1098;
            public const int LayoutMacroNaoLocalizado = 1099;
            public const int LimpaPontoControle = 1100;
            public const int LimpaLayoutAcaoEmbarcada = 1101;
            public const int AtivaGrupoDeMacros = 1108;
            public const int EmbarqueDeMotorista = 1111;
            public const int EmbarqueDeAcaoAVD = 1112;
            public const int EmbarqueLayoutGrupoAreaAVDNaoExecutado = 1250;
        }

        /// <summary>
        /// Implicit values from 0 (Elvilor) to 5 (Mirotro). If the value is stored as a number,
        /// reordering or inserting members changes what stored numbers mean.
        /// </summary>
        public enum Bases
        {
            Elvilor,
            CaltaVik,
            Mitavik,
            Garrivan,
            Valvanix,
            Mirotro
        }

        public static class Clientes
        {
            public const int codigoDALRIREL = 375481;
        }

        /// <summary>
        /// The two flag values fit Comandos.expiraPorTempo. The times are in minutes, so the
        /// 10-minute default is 600 seconds and the 60-minute confirmation is 3,600 seconds.
        /// </summary>
        public static class ConfiguracaoDoComando
        {
            public const int ExpiraPorTempo = 1;
            public const int NaoExpiraPorTempo = 0;
            public const int TempoPadraoExpiracao = 10; //minutos
            public const int TempoPadraoDeConfirmacao = 60; //minutos
        }

        /// <summary>
        /// A const string, so its text is compiled into every assembly that reads it, and a change
        /// needs those rebuilt.
        /// </summary>
        public static class EmailsPadrao
        {
            public const string Desenvolvimento = "desenvolvimento@empresa.example";
        }

        /// <summary>
        /// Company codes as constants. CodWebRadar and CodOpenWebRadar both hold 3219874 and are
        /// interchangeable in comparisons.
        /// </summary>
        public static class EmpresaRastreamento
        {
            public const int CodOpenSascar = 164048;
            public const int CodOpenOnixSat = 17803;
            public const int CodOpenOmnilink = 37206;
            public const int CodOpenHPS = 669018;
            public const int CodOpenChipSat = 929720;
            public const int CodOpenAutoSat = 38315;
            public const int CodOpenCielo = 236086;
            public const int CodOpenLinker = 1515658;
            public const int CodOpenLink = 2293682;
            public const int CodOpenAutotrac = 696234;
            public const int CodOpenContech = 2460578;
            public const int CodOpenSighra = 580314;
            public const int CodOpenControlloc = 75657;
            public const int CodOpen3S = 2578438;
            public const int CodOpenMobile = 2428084;
            public const int CodOpenThck = 3164462;
            public const int CodWebRadar = 3219874;
            public const int CodOpenRavex = 1093381;
            public const int CodOpenAutoCargo = 177608;
            public const int CodOpenCeabs = 2132281;
            public const int CodOpenMixTelematics = 3515209;
            public const int CodOpenWebRadar = 3219874;
            public const int CodOpenVeltec = 684461;
            public const int CodOpenBySat = 1280885;
            public const int CodOpenPositron = 701811;
            public const int CodOpenSatPlus = 3684063;
            public const int CodOpenOmnicom = 3701145;
            public const int CodOpenOmniFrota = 1815949;
        }

        /// <summary>
        /// Tracking-company codes by provider name, as Grava.AtualizaUltimaSequenciaDaRequisicao
        /// groups them; each value is the code Consulta.BuscaUltimaSequenciaDaRequisicao reads.
        /// </summary>
        public enum CodigosRastreamento
        {
            /// <summary>
            /// Cast to int, 21 of these members each equal one constant in EmpresaRastreamento. Six
            /// of that class's distinct numbers, among them 37206 and 38315, have no member here.
            /// </summary>
            SASCAR = 164048,
            RASTREAMENTO_RND = 669018,
            EBS = 929720,
            EBS_2_WAY = 696234,
            INTERVIAS_AMERICANA = 177608,
            CMO_SEG = 1815949,
            OMNILINK = 17803,
            GLOBALSAT_SOLO = 1515658,
            A_BROADCASTING = 2460578,
            MAESTRO = 2578438,
            LINCE_FULL = 2428084,
            GERENCIA_DE_RISCO = 236086,
            WIZCOM = 580314,
            AUTOTRAC_SOLARIS_CARGAS = 2293682,
            NSTECH = 3515209,
            L_E_N_CARGAS = 3219874,
            DATATRACK_MAIX = 1280885,
            LOGICKS = 701811,
            MM_MOBILE = 75657,
            SPOT_TRACE = 1093381,
            GERENCIADOR_DE_RISCO_AUTOTRAC = 3701145
        }

        /// <summary>
        /// Members carry the StatusEventoVeiculo field names in the same order, numbered from
        /// cdVeic 0 to dtAlter 50. nameof or ToString on a member gives the matching field name.
        /// </summary>
        public enum EntidadeSatatusEventoVeiculo
        {
            cdVeic,
            cdEnderRastr,
            CdEmpRastrea,
            flSensorIgnicao,
            dtAltSensorIgnicao,
            flSensorPortas,
            dtAltSensorPortas,
            flSensorPortaMotorista,
            dtAltSensorPortaMotorista,
            flSensorPortaCarona,
            dtAltSensorPortaCarona,
            flSensorBau,
            dtAltSensorBau,
            flSensorBauTraseiro,
            dtAltSensorBauTraseiro,
            flSensorBauLateral,
            dtAltSensorBauLateral,
            flSensorSirene,
            dtAltSirene,
            flSensorPanico,
            dtAltPanico,
            flSensorJammer,
            dtAltJammer,
            flSensorPainelViolado,
            dtAltPainel,
            flSensorBateria,
            dtAltBateria,
            flSensorEngate,
            dtAltSensorEngate,
            flSensorTrava5Roda,
            dtAltSensor5Roda,
            flSensorBloqueio,
            dtAltBloqueio,
            flAtuadorPortas,
            dtAltAtuadorPortas,
            flAtuadorPortaMotorista,
            dtAltAtuadorPortaMotorista,
            flAtuadorPortaCarona,
            dtAltAtuadorPortaCarona,
            flAtuadorBau,
            dtAltAtuadorBau,
            flAtuadorBauTraseiro,
            dtAltAtuadorBauTraseiro,
            flAtuadorBauLateral,
            dtAltAtuadorBauLateral,
            flAtuadorEngate,
            dtAltAtuadorEngate,
            flAtuadorTrava5Roda,
            dtAltAtuador5Roda,
            dtIncl,
            dtAlter
        }

        /// <summary>
        /// Event codes that share names with AlarmesNaoConformidades members but not their numbers
        /// (3061 against 95, and 3047 against 1096).
        /// </summary>
        public static class Eventos
        {
            public const int TransitoLento = 3061;
            public const int EmbarqueDeMacros = 3047;
        }

        /// <summary>
        /// Implicit values 0 to 16. The CD group and the DT group list the same six data kinds in
        /// the same order, followed by two DT entries and three CD entries. ToString gives the
        /// member name exactly as written.
        /// </summary>
        public enum ParametrosRequisicao
        {
            CDULTPOS,
            CDULTTEMP,
            CDULTEVENTO,
            CDULTMSG,
            CDULTMACRO,
            CDULTSTATUSCMD,
            DTULTPOS,
            DTULTTEMP,
            DTULTEVENTO,
            DTULTMSG,
            DTULTMACRO,
            DTULTSTATUSCMD,
            DTULTATUALIZAACESS,
            DTULTATUALIZALAYMACRO,
            CDULTIDROTA,
            CDULTDADOS,
            CDULTIMPORT
        }

        /// <summary>
        /// Two groups of process codes, 1 to 5 and 6 to 10, each contiguous.
        /// </summary>
        public static class Processos
        {
            public const int codigoSascarRequisicao = 1;
            public const int codigoSascarProcessos = 2;
            public const int codigoSascarTemperatura = 3;
            public const int codigoSascarComandos = 4;
            public const int codigoSascarAtualizacao = 5;

            public const int codigoOmnilinkSCProcessos = 6;
            public const int codigoOmnilinkSCComandos = 7;
            public const int codigoOmnilink2Processos = 8;
            public const int codigoOmnilink2Comandos = 9;
            public const int codigoOmnilinkGolden = 10;
        }

        /// <summary>
        /// Ten consecutive routine codes from 1 to 10. 0 is not used, so an unset int field matches
        /// no routine.
        /// </summary>
        public static class Rotinas
        {
            public const int ProcessaInterface = 1;
            public const int RequisicaoDeDados = 2;
            public const int ProcessaPosicoes = 3;
            public const int ProcessaMsgLivre = 4;
            public const int ProcessaMacros = 5;
            public const int ProcessaEventos = 6;
            public const int ProcessaEnvioComandos = 7;
            public const int ProcessaConfirmacaoComandos = 8;
            public const int ProcessaDados = 9;
            public const int DeleteLogs = 10;
        }

        /// <summary>
        /// Six consecutive states from 0 to 5. The default 0 of an unset int reads as Enviar.
        /// </summary>
        public static class StatusComando
        {
            public const int Enviar = 0;
            public const int Enviado = 1;
            public const int AguardConfimacao = 2;
            public const int Confirmado = 3;
            public const int Erro = 4;
            public const int Cancelado = 5;
        }

        /// <summary>
        /// Permitido is 0, so a field left at its default counts as allowed.
        /// </summary>
        public static class StatusDoAlerta
        {
            public const int Permitido = 0;
            public const int NaoPermitido = 1;
        }

        public static class TipoUsuario
        {
            /// <summary>
            /// A static field with no initializer, so it reads 0 until some code assigns it.
            /// </summary>
            public static int Sistema;
        }

        /// <summary>
        /// Explicit values 0 to 3, so casting a stored int maps back directly, for example 2
        /// becomes HORAS.
        /// </summary>
        public enum TipoCalculoCalandario
        {
            MES = 0,
            DIAS = 1,
            HORAS = 2,
            MINUTOS = 3
        }
        
        /// <summary>
        /// The same 0 and 1 stand for absence and presence across four unrelated traits, so a bare
        /// number does not show which trait it belongs to.
        /// </summary>
        public static class TipoDeEquipamento
        {
            public const int SemAntenaSatelite = 0;
            public const int ComAntenaSatelite = 1;
            public const int SemAntenaGprs = 0;
            public const int ComAntenaGprs = 1;
            public const int PossuiIE = 1;
            public const int NaoPossuiIE = 0;
            public const int PermiteIE = 1;
            public const int NaoPermiteIE = 0;
        }
        /// <summary>
        /// Implicit values 0 to 3, with CPF at 0 as the default.
        /// </summary>
        public enum TipoDocumento
        {
            CPF,
            RG,
            CNH,
            PLACA
        }
        /// <summary>
        /// Two layout kinds, 0 and 1.
        /// </summary>
        public enum TipoLayoutMacros
        {
            LayoutPadrao,
            LayoutSequenciado
        }
        /// <summary>
        /// Fourteen request kinds numbered 0 to 13, with AUTENTICACAO at 0 as the default of an
        /// unset field.
        /// </summary>
        public enum TipoRequisicao
        {
            AUTENTICACAO,
            GLOBAL,
            POSICAO,
            TEMPERATURA,
            EVENTOS,
            MSG,
            MACROS,
            STATUS_COMANDOS,
            ACESSORIOS_VEICULO,
            LAYOUTS_MACRO,
            ENVIO_COMANDOS,
            IMPORTACAO,
            VEICULO,
            TELEMETRIA
        }
        /// <summary>
        /// Three service kinds, 0 to 2.
        /// </summary>
        public enum TipoServico
        {
            PROCESSAMENTO,
            REQUISICAO,
            ENVIACOMANDOS
        }
        /// <summary>
        /// Six consecutive target states from Inicial 0 to Erro 5.
        /// </summary>
        public static class TipoSituacaoAlvos
        {
            public const int Inicial = 0;
            public const int SolicitadaAssociacao = 1;
            public const int AssociacaoEfetuada = 2;
            public const int SolicitadaTransmissao = 3;
            public const int TransmitidoAoVeiculo = 4;
            public const int Erro = 5;
        }

        /// <summary>
        /// ComNovaViagem is 1 and ComViagemAndamento is 0, so an unset int reads as a trip in
        /// progress.
        /// </summary>
        public static class TipoSituacaoVeiculoEmViagem
        {
            public const int ComNovaViagem = 1;
            public const int ComViagemAndamento = 0;
        }
        /// <summary>
        /// Codes 0, 2 and 3, with 1 unused. Macro here is 2, while TiposMensagen.Macro is 1.
        /// </summary>
        public static class TiposComando
        {
            public const int Comando = 3;
            public const int Mensagen = 0;
            public const int Macro = 2;
        }

        /// <summary>
        /// One-letter codes plus two longer words. String equality with == is ordinal and
        /// case-sensitive, so "n" does not match Novo.
        /// </summary>
        public static class TiposRegistro
        {
            public const string Aguradando = "A";
            public const string Novo = "N";
            public const string Processado = "P";
            public const string Concluido = "C";
            public const string Todos = "Todos";
            public const string Individual = "Individual";
        }
        /// <summary>
        /// Two target types, 4 and 5, matching no other range in this file.
        /// </summary>
        public static class tipoDeAlvo
        {
            public const int Cliente = 4;
            public const int PontoDeApoio = 5;
        }
        /// <summary>
        /// Two scales share this class: ComAlarme 1 and SemAlarme 2 reuse the numbers of
        /// EmMonitoracao and MonitoracaoParcial, so the meaning depends on which field holds the
        /// value.
        /// </summary>
        public static class tiposSituacaoDeProcessos
        {
            public const int NaoMonitora = 0;
            public const int EmMonitoracao = 1;
            public const int MonitoracaoParcial = 2;
            public const int ComAlarme = 1;
            public const int SemAlarme = 2;
        }
    }
}
