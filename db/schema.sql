-- ClasseBiblioteca database: every table, column, procedure and function that the library
-- (src/) reads or writes. T-SQL for SQL Server, batches split by GO lines. One catalog serves the
-- four connection strings (elvilorConnectionString, elvilorConnectionMobile, ConnectionDBMonitor,
-- ConnectionDBTecnologia).
-- Types follow how the code reads each column: flags parsed as integers are int, dates read
-- with Convert.ToDateTime are datetime, byte[] is varbinary(max), codes and counters are int,
-- plates, tracker addresses and account numbers are text.

-- ---------------------------------------------------------------------------------------------
-- Configuration, sequences and logs
-- ---------------------------------------------------------------------------------------------

-- Named counters of BuscaId (one row per counter name, e.g. 'cdMsg', 'cdEmail').
CREATE TABLE Sequencia (
    dsCampo varchar(50) NOT NULL PRIMARY KEY,
    vlUltimo int NOT NULL DEFAULT 0
)
GO

-- Parameters of each tracking company program: the executable that serves it and the last
-- sequence / date requested from the tracking company.
CREATE TABLE ParamEmpRastrea (
    id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CdEmpRastrea int NOT NULL,
    dsExecutavel varchar(100) NULL,
    CDULTPOS int NULL,
    CDULTTEMP int NULL,
    CDULTEVENTO int NULL,
    CDULTMSG int NULL,
    CDULTMACRO int NULL,
    CDULTSTATUSCMD int NULL,
    DTULTPOS datetime NULL,
    DTULTTEMP datetime NULL,
    DTULTEVENTO datetime NULL,
    DTULTMSG datetime NULL,
    DTULTMACRO datetime NULL,
    DTULTSTATUSCMD datetime NULL,
    DTULTATUALIZAACESS datetime NULL,
    DTULTATUALIZALAYMACRO datetime NULL,
    CDULTIDROTA int NULL,
    CDULTMSGCHAT int NULL,
    CDULTDADOS int NULL,
    CDULTIMPORT int NULL
)
GO

CREATE TABLE Param (
    FLVIROUCHAVEIDEXTERNO int NULL
)
GO

CREATE TABLE ParamIntegracaoClientes (
    cdCli int NOT NULL,
    cdParametro varchar(50) NOT NULL,
    vlParametro varchar(100) NULL,
    CONSTRAINT PK_ParamIntegracaoClientes PRIMARY KEY (cdCli, cdParametro)
)
GO

-- Error log written by INTEGRASPINSERELOGINTEGRACAO. Texts are unbounded: the messages carry
-- whole SQL statements, and a failed log insert would make the logging path call itself again.
CREATE TABLE LogIntegracao (
    cdLog int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cdEmpRastrea int NULL,
    dsRotina varchar(max) NULL,
    dsRegra varchar(max) NULL,
    dsExcecao varchar(max) NULL,
    dsAcao varchar(max) NULL,
    dsProcesso varchar(max) NULL,
    dtIncl datetime NOT NULL DEFAULT getdate()
)
GO

CREATE TABLE ErroIntegracaoCli (
    cdCli int NULL,
    cdTipo int NULL,
    DSERRO varchar(max) NULL,
    dtIncl datetime NULL,
    cdop int NULL
)
GO

CREATE TABLE LogEmailAutotrac (
    MessageID varchar(255) NOT NULL,
    flSituacao int NULL
)
GO

-- Process monitoring (ConnectionDBMonitor)
CREATE TABLE ProcMonit (
    cdProc int NOT NULL PRIMARY KEY,
    dtinicio datetime NULL,
    dtultexec datetime NULL,
    dtultreceb datetime NULL,
    dtultgrava datetime NULL,
    flAlarme int NULL,
    dsLembrete varchar(255) NULL
)
GO

CREATE TABLE Ciclos (
    cdProcesso int NOT NULL,
    cdCiclo int NOT NULL,
    dtIni datetime NULL,
    dtFim datetime NULL
)
GO

CREATE TABLE CicloDetalhado (
    cdProcesso int NOT NULL,
    cdCiclo int NOT NULL,
    cdRotinaNivel1 int NULL,
    cdRotinaNivel2 int NULL,
    cdRotinaNivel3 int NULL,
    cdRotinaNivel4 int NULL,
    cdRotinaNivel5 int NULL
)
GO

CREATE TABLE TempoRotina (
    cdProcesso int NOT NULL,
    cdCiclo int NOT NULL,
    cdRotina int NOT NULL,
    dtIni datetime NULL,
    dtFim datetime NULL
)
GO

CREATE TABLE TempoBanco (
    cdProcesso int NOT NULL,
    cdCiclo int NOT NULL,
    cdRotina int NOT NULL,
    dtIni datetime NULL,
    dtFim datetime NULL
)
GO

-- State of each process / cycle / routine, kept by SPAtualizaControleMonitor.
CREATE TABLE ControleMonitor (
    cdProcesso int NOT NULL,
    cdCiclo int NOT NULL,
    cdRotina int NOT NULL,
    dsStatusRotina varchar(50) NULL,
    dsStatusCiclo varchar(50) NULL,
    dtAlter datetime NULL,
    CONSTRAINT PK_ControleMonitor PRIMARY KEY (cdProcesso, cdCiclo, cdRotina)
)
GO

-- ---------------------------------------------------------------------------------------------
-- Registers: people, clients, cities, tracking companies
-- ---------------------------------------------------------------------------------------------

CREATE TABLE CadastroPFJ (
    CdPFJ int NOT NULL PRIMARY KEY,
    nrCGCCPF varchar(20) NULL,
    dsNome varchar(100) NULL,
    CdCid int NULL
)
GO

CREATE TABLE Cliente (
    CdCli int NOT NULL PRIMARY KEY,
    FLNAOENVIASUPER int NULL,
    flLerAutoAlarmesSemViag int NULL,
    flLerAutoMacrosSemViag int NULL,
    flGeraAlertaPerdaBateriaSemAE int NULL,
    flGeraParadaNProg int NULL,
    flNaoVerificaDistanciaEntrega int NULL,
    flTpEmbarqueMotorista int NULL,
    flPermiteRAsemAE int NULL,
    FLENVIANCONFVIAG int NULL,
    DSEMAILNCONF varchar(500) NULL
)
GO

CREATE TABLE Transp (
    cdtransp int NOT NULL PRIMARY KEY
)
GO

CREATE TABLE CliDestinatario (
    CdCli int NOT NULL,
    CdCliDest int NOT NULL
)
GO

CREATE TABLE SilPseudoTransp (
    CdCli int NOT NULL,
    CdTransp int NOT NULL,
    dsPseudonimo varchar(100) NULL
)
GO

CREATE TABLE Estado (
    cdUF int NOT NULL PRIMARY KEY,
    dsSiglaUF varchar(2) NULL
)
GO

CREATE TABLE Cidade (
    CdCid int NOT NULL PRIMARY KEY,
    dsNomeCid varchar(100) NULL,
    cdUF int NULL
)
GO

CREATE TABLE EmpRastreamento (
    CDEMPRASTREA int NOT NULL PRIMARY KEY,
    VLINTELIGENCIAEMB int NULL
)
GO

CREATE TABLE GerRiscoCli (
    cdGerRiscoCli int NOT NULL PRIMARY KEY,
    cdOpRastr int NULL,
    dsNaoGerarAlertas varchar(500) NULL,
    dsNaoGerarAlertaARisco varchar(500) NULL,
    flLerAutoAlarmes int NULL,
    flLerAutoMacros int NULL
)
GO

CREATE TABLE EmailCliente (
    cdCli int NOT NULL,
    cdTpEmail int NOT NULL,
    cdTransp int NULL,
    dsEmail varchar(255) NULL
)
GO

CREATE TABLE EmailListaNegra (
    dsEmail varchar(255) NOT NULL,
    dtIncl datetime NULL
)
GO

CREATE TABLE ProdutosIntegracao (
    cdCli int NOT NULL,
    dsProdCli varchar(100) NULL,
    CdProdOpen int NULL
)
GO

CREATE TABLE SilTipoCarga (
    cdCli int NOT NULL,
    cdTipoCarga int NULL,
    dsTipoCarga varchar(100) NULL
)
GO

CREATE TABLE SilTipoServico (
    cdCli int NOT NULL,
    cdTipoServico int NULL,
    dsTipoServico varchar(100) NULL
)
GO

CREATE TABLE SilTipoProgramacao (
    cdCli int NOT NULL,
    cdTipoProgramacao int NULL,
    dsTipoProgramacao varchar(100) NULL
)
GO

CREATE TABLE SilProgramacao (
    cdCli int NOT NULL,
    nrProgramacao varchar(30) NULL,
    dtIncl datetime NULL
)
GO

CREATE TABLE TipoVeic (
    cdTpVeic int NOT NULL PRIMARY KEY,
    dsTpVeic varchar(100) NULL
)
GO

CREATE TABLE TipoCarroceria (
    cdTipoCar int NOT NULL PRIMARY KEY,
    dsTipoCar varchar(100) NULL,
    flRecebeSensorTemperatura int NULL
)
GO

CREATE TABLE TpAcessMotivoManut (
    cdMotivoManutencao int NOT NULL PRIMARY KEY
)
GO

-- ---------------------------------------------------------------------------------------------
-- Vehicles, trackers and accessories
-- ---------------------------------------------------------------------------------------------

CREATE TABLE Veiculo (
    cdVeic int NOT NULL PRIMARY KEY,
    cdEmpRastrea int NULL,
    cdEmpRastrea2 int NULL,
    cdEnderRastr varchar(30) NULL,
    cdEnderRastr2 varchar(30) NULL,
    nrPlaca varchar(10) NULL,
    nrFrota varchar(20) NULL,
    nrNivelSeg varchar(2) NULL,
    nrContaEmpRastr varchar(20) NULL,
    nrContaEmpRastr2 varchar(20) NULL,
    nrVersaoFirmware varchar(30) NULL,
    dsServidor varchar(50) NULL,
    dsModRastreador varchar(50) NULL,
    flIniciouViagem int NULL,
    flPermiteIE int NULL,
    flPossuiIE int NULL,
    flTpRastGPRS int NULL,
    flTpRastSatelital int NULL,
    flPermiteEnviarComando int NULL,
    cdModeloEquip varchar(20) NULL,
    FlpossuiTelemetria int NULL,
    cdContaTecCli int NULL,
    dsSensor1 varchar(50) NULL,
    dsSensor2 varchar(50) NULL,
    dsSensor3 varchar(50) NULL,
    dsSensor4 varchar(50) NULL,
    dtAlterSensores datetime NULL,
    cdTipoCar int NULL,
    flSitManut int NULL
)
GO

CREATE TABLE ModeloEquip (
    cdEmpRastrea int NOT NULL,
    cdModeloEquip varchar(20) NOT NULL,
    dsModeloEquip varchar(100) NULL
)
GO

CREATE TABLE SegundoRastreador (
    veiId_Pri varchar(30) NOT NULL,
    veiId_Seg varchar(30) NULL,
    dtIncl datetime NULL,
    dtAlter datetime NULL,
    cdOp int NULL
)
GO

CREATE TABLE VeiculoPosicao (
    cdEmpRastrea int NOT NULL,
    cdEnderRastr varchar(30) NOT NULL,
    dtPos datetime NULL
)
GO

-- Columns in the order of INSERT INTO VEICULOTEMPERATURA SELECT (Consulta.MotoristaETemperatura.cs): vehicle,
-- inclusion time, temperature time, six temperatures.
CREATE TABLE VeiculoTemperatura (
    cdVeic int NOT NULL PRIMARY KEY,
    dtIncl datetime NULL,
    dtUltTemp datetime NULL,
    vlTemp1 int NULL,
    vlTemp2 int NULL,
    vlTemp3 int NULL,
    vlTemp4 int NULL,
    vlTemp5 int NULL,
    vlTemp6 int NULL
)
GO

CREATE TABLE AcessorioTecnologia (
    cdEmpRastrea int NOT NULL,
    nrTpAcessTecn int NULL,
    nrTpAcessOpen int NULL,
    dsTpAcess varchar(100) NULL,
    cdAcess int NULL,
    dtIncl datetime NULL,
    cdOp int NULL,
    dtAltr datetime NULL
)
GO

CREATE TABLE AcessVeic (
    cdVeic int NOT NULL,
    cdTpAcess int NOT NULL,
    vlAcessVeic varchar(50) NULL,
    dtIncl datetime NULL,
    CdOp int NULL,
    dtAlter datetime NULL,
    dtUltVerificacao datetime NULL
)
GO

CREATE TABLE HistManutVeic (
    cdVeic int NOT NULL,
    DTSOLICITA datetime NULL,
    DSMOTIVO varchar(255) NULL,
    DSCAUSAMANUT varchar(255) NULL,
    FLSITUACAO int NULL,
    dtIncl datetime NULL
)
GO

-- Last known state of each sensor / actuator of a vehicle (fields of Maskara.StatusEventoVeiculo).
CREATE TABLE StatusEventoVeiculo (
    cdVeic int NOT NULL,
    cdEnderRastr varchar(30) NULL,
    CdEmpRastrea int NOT NULL,
    flSensorIgnicao int NULL,
    dtAltSensorIgnicao datetime NULL,
    flSensorPortas int NULL,
    dtAltSensorPortas datetime NULL,
    flSensorPortaMotorista int NULL,
    dtAltSensorPortaMotorista datetime NULL,
    flSensorPortaCarona int NULL,
    dtAltSensorPortaCarona datetime NULL,
    flSensorBau int NULL,
    dtAltSensorBau datetime NULL,
    flSensorBauTraseiro int NULL,
    dtAltSensorBauTraseiro datetime NULL,
    flSensorBauLateral int NULL,
    dtAltSensorBauLateral datetime NULL,
    flSensorSirene int NULL,
    dtAltSirene datetime NULL,
    flSensorPanico int NULL,
    dtAltPanico datetime NULL,
    flSensorJammer int NULL,
    dtAltJammer datetime NULL,
    flSensorPainelViolado int NULL,
    dtAltPainel datetime NULL,
    flSensorBateria int NULL,
    dtAltBateria datetime NULL,
    flSensorEngate int NULL,
    dtAltSensorEngate datetime NULL,
    flSensorTrava5Roda int NULL,
    dtAltSensor5Roda datetime NULL,
    flSensorBloqueio int NULL,
    dtAltBloqueio datetime NULL,
    flAtuadorPortas int NULL,
    dtAltAtuadorPortas datetime NULL,
    flAtuadorPortaMotorista int NULL,
    dtAltAtuadorPortaMotorista datetime NULL,
    flAtuadorPortaCarona int NULL,
    dtAltAtuadorPortaCarona datetime NULL,
    flAtuadorBau int NULL,
    dtAltAtuadorBau datetime NULL,
    flAtuadorBauTraseiro int NULL,
    dtAltAtuadorBauTraseiro datetime NULL,
    flAtuadorBauLateral int NULL,
    dtAltAtuadorBauLateral datetime NULL,
    flAtuadorEngate int NULL,
    dtAltAtuadorEngate datetime NULL,
    flAtuadorTrava5Roda int NULL,
    dtAltAtuador5Roda datetime NULL,
    dtIncl datetime NULL,
    dtAlter datetime NULL,
    CONSTRAINT PK_StatusEventoVeiculo PRIMARY KEY (CdEmpRastrea, cdVeic)
)
GO

CREATE TABLE IntegraMotorista (
    cdEmpRastrea int NOT NULL,
    cdMotorista int NOT NULL,
    dsNome varchar(100) NULL,
    tpDocumento varchar(10) NULL,
    nrDocumento varchar(20) NULL,
    dsLogin varchar(50) NULL,
    dsSenha varchar(50) NULL,
    dtIncl datetime NULL,
    dtAlter datetime NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- Trips, routes, targets and monitoring
-- ---------------------------------------------------------------------------------------------

CREATE TABLE Rota (
    cdRota int NOT NULL PRIMARY KEY,
    dsRota varchar(100) NULL,
    cdCli int NULL
)
GO

CREATE TABLE Viagem (
    cdViag int NOT NULL PRIMARY KEY,
    cdmonitviag int NULL,
    CdCli int NULL,
    cdEndRastr varchar(30) NULL,
    nrPlacaCavalo varchar(10) NULL,
    NRPLACACARRETA varchar(10) NULL,
    cdVeic int NULL,
    cdEmpRastrea int NULL,
    cdRota int NULL,
    nrCPFMot1 varchar(14) NULL,
    nrCPFMot2 varchar(14) NULL,
    CDMOT1 int NULL,
    CDTRANSP int NULL,
    CDCIDORIG int NULL,
    CDCIDDEST int NULL,
    flSituacao int NULL,
    dtPrevIni datetime NULL,
    dtPrevFim datetime NULL,
    dtIni datetime NULL,
    dtFim datetime NULL,
    cdGerRiscoCli int NULL,
    flAlvos int NULL,
    dsControleViag1 varchar(255) NULL
)
GO

CREATE TABLE ViagemCompl (
    cdViag int NOT NULL PRIMARY KEY,
    FLPROCTEMP int NULL,
    DTINCLPROCTEMP datetime NULL,
    DTULTPROCTEMP datetime NULL,
    cdPAS int NULL
)
GO

CREATE TABLE DocsCliente (
    CdViag int NOT NULL,
    nrDoc varchar(30) NOT NULL,
    dsObs varchar(500) NULL
)
GO

-- Points of a trip (support points, flOrigem 1, and delivery documents, flOrigem 2) that
-- SPPONTOSEDOCUMENTOSDAVIAGEM hands to Funcao.AssociaAlvos.
CREATE TABLE PontoViagem (
    cdViag int NOT NULL,
    nrSeq int NOT NULL,
    flOrigem int NULL,
    cdApoio int NULL,
    cdDoc int NULL,
    dsNome varchar(100) NULL,
    vlLat varchar(20) NULL,
    vlLong varchar(20) NULL,
    dsRua varchar(100) NULL,
    nrRua varchar(20) NULL,
    dsBairro varchar(100) NULL,
    nrCEP varchar(10) NULL,
    nrFone1 varchar(20) NULL,
    nrFone2 varchar(20) NULL,
    cdCID int NULL,
    cdTpAlvo int NULL,
    CONSTRAINT PK_PontoViagem PRIMARY KEY (cdViag, nrSeq)
)
GO

-- Targets sent to the tracker; one row per trip and sequence ("duplicate key" is expected).
CREATE TABLE AlvoEmbarcado (
    cdAlvoEmb int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cdViag int NOT NULL,
    nrSeq int NOT NULL,
    flSituacao int NULL,
    dsErro varchar(255) NULL,
    flOrigem int NULL,
    dsNome varchar(100) NULL,
    vlLat varchar(20) NULL,
    vlLong varchar(20) NULL,
    dsRua varchar(100) NULL,
    nrRua varchar(20) NULL,
    dsBairro varchar(100) NULL,
    nrCEP varchar(10) NULL,
    nrFone1 varchar(20) NULL,
    nrFone2 varchar(20) NULL,
    dsFax varchar(20) NULL,
    dtIncl datetime NULL,
    CdOp int NULL,
    CdCid int NULL,
    cdApoio int NULL,
    cdDoc int NULL,
    cdTpAlvo int NULL
)
GO

CREATE UNIQUE INDEX IX_AlvoEmbarcado_Viag_Seq ON AlvoEmbarcado (cdViag, nrSeq)
GO

CREATE TABLE AlvoPerfil (
    CdEmpRastrea int NOT NULL,
    idPerfil int NOT NULL,
    dsPerfil varchar(100) NULL,
    dsServidor varchar(50) NULL,
    dtIncl datetime NULL
)
GO

CREATE TABLE Monitoracao (
    cdMonit int NOT NULL PRIMARY KEY,
    cdViag int NULL,
    cdAlvo int NULL,
    CdCli int NULL,
    cdCarreta1 int NULL,
    cdVeic int NULL,
    CdEmpRastrea int NULL,
    CdEndRastr varchar(30) NULL,
    nrPlacaVeic varchar(10) NULL,
    flSituacao int NULL,
    dtIniMonit datetime NULL,
    dtFimMonit datetime NULL,
    dtUltPos datetime NULL,
    dtPosAnt datetime NULL,
    dtCancela datetime NULL,
    dtEncerraMonit datetime NULL,
    vlUltPosLat float NULL,
    vlUltPosLong float NULL,
    vlPosAntLat float NULL,
    vlPosAntLong float NULL,
    flsupervisor int NULL,
    DSNAOGERARALERTAS varchar(500) NULL,
    DSNAOGERARALERTASALVO varchar(500) NULL,
    vlNivelAlerta int NULL,
    FLBLOQUEADO int NULL,
    dtbloqueio datetime NULL,
    flTravaBau int NULL,
    flProibeDesEngate int NULL,
    flSitSireneLed int NULL,
    flAlerta int NULL
)
GO

CREATE TABLE MonitHistPos (
    cdMonit int NOT NULL,
    dtPos datetime NOT NULL,
    vlLat float NULL,
    vlLong float NULL,
    vlVelocidade int NULL
)
GO

CREATE TABLE MonitHistTemp (
    cdMonit int NOT NULL,
    cdViag int NULL,
    dtTemp datetime NULL,
    vlTemp1 int NULL,
    vlTemp2 int NULL,
    vlTemp3 int NULL,
    vlTemp4 int NULL,
    vlTemp5 int NULL,
    vlTemp6 int NULL,
    dtIncl datetime NULL
)
GO

CREATE TABLE MonitHist (
    CDMONIT int NOT NULL,
    DTHIST datetime NULL,
    FLTIPOHIST int NULL,
    DSHIST varchar(max) NULL,
    CDVIAG int NULL,
    DTALTER datetime NULL,
    DTINCL datetime NULL,
    CDOP int NULL
)
GO

CREATE TABLE MonitHistSuper (
    cdMonitHistSuper int NOT NULL PRIMARY KEY,
    cdMonit int NOT NULL,
    dsMotivoSupervisor varchar(500) NULL,
    flPrioridade int NULL,
    flSituacao int NULL,
    dtIncl datetime NULL,
    cdOpIncl int NULL,
    flMotivoSuper int NULL,
    flSupervisor int NULL
)
GO

CREATE TABLE MonitCheckPoint (
    cdMonit int NOT NULL,
    CdOp int NULL,
    cdPonto int NULL,
    CdCid int NULL,
    dtCheckPoint datetime NULL,
    dsDesc varchar(500) NULL,
    flOrigem int NULL,
    dtIncl datetime NULL,
    dtAlter datetime NULL
)
GO

CREATE TABLE MonitEvento (
    cdMonit int NOT NULL,
    cdEvento int NULL,
    cdViag int NULL,
    cdMsg int NULL,
    dtEvt datetime NULL,
    dtPos datetime NULL,
    dsDados varchar(max) NULL,
    cdop int NULL,
    cdtpalvo int NULL,
    cdalvo int NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- Alerts (non-conformities)
-- ---------------------------------------------------------------------------------------------

CREATE TABLE TipoNConf (
    cdTpNConf int NOT NULL PRIMARY KEY,
    vlPrioridade int NULL
)
GO

CREATE TABLE NConf (
    cdNConf int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cdTpNConf int NULL,
    dtNConf datetime NULL,
    mmNConf varchar(max) NULL,
    CdOp int NULL,
    cdOpIncl int NULL,
    dtAlter datetime NULL,
    dtIncl datetime NULL,
    flSituacao int NULL,
    vlPrioridade int NULL
)
GO

CREATE TABLE MonitNConf (
    cdNConf int NOT NULL,
    cdMonit int NOT NULL,
    CdOp int NULL,
    flSituacao int NULL,
    cdTpNConf int NULL,
    dtUltPos datetime NULL,
    dtIncl datetime NOT NULL DEFAULT getdate(),
    CONSTRAINT PK_MonitNConf PRIMARY KEY (cdNConf, cdMonit)
)
GO

CREATE TABLE NConfNgerarSemAe (
    cdCli int NOT NULL,
    cdTpNConf int NOT NULL
)
GO

CREATE TABLE AlertasViolacaoCli (
    cdCli int NOT NULL,
    cdGerRiscoCli int NULL,
    cdTpNConf int NOT NULL,
    flViagIniciada int NULL
)
GO

CREATE TABLE EventoAlerta (
    cdTpNConf int NOT NULL,
    cdEvento int NOT NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- Messages, macros and technology events
-- ---------------------------------------------------------------------------------------------

CREATE TABLE Mensagens (
    cdMsg int NOT NULL PRIMARY KEY,
    dtCriacao datetime NULL,
    dtReceb datetime NULL,
    dtPos datetime NULL,
    dtIncl datetime NULL,
    dtLeitura datetime NULL,
    dsMsgOrig varchar(max) NULL,
    dsMsg varchar(max) NULL,
    flTipoMsg int NULL,
    cdMonit int NULL,
    cdViag int NULL,
    nrMacro varchar(20) NULL,
    cdMacro int NULL,
    cdOp int NULL,
    cdEmpRastrea int NULL,
    nrContaEmpRastr varchar(20) NULL,
    cdEndRastr varchar(30) NULL,
    FlIgnicao int NULL
)
GO

CREATE TABLE MacroOmnilink (
    nrSeqMacro int NOT NULL,
    cdEmpRastrea int NULL,
    nrContaEmpRastr varchar(20) NULL,
    nrMacro int NULL,
    dsMacro varchar(255) NULL,
    dsMsgLayout varchar(max) NULL,
    vlQtdeCampos int NULL,
    flTipoMacro varchar(1) NULL,
    dtIncl datetime NULL,
    dtAlter datetime NULL
)
GO

CREATE TABLE MacroCli (
    cdMacroCli int NOT NULL PRIMARY KEY,
    cdEmpRastrea int NULL,
    nrContaEmpRastr varchar(20) NULL,
    nrMacro int NULL,
    nrVerMacro varchar(10) NULL,
    cdMacro int NULL,
    CdCli int NULL,
    dsMacroCli varchar(255) NULL,
    dsMascara varchar(max) NULL,
    flTipoMacro varchar(1) NULL,
    dtIncl datetime NULL,
    dtAlter datetime NULL
)
GO

CREATE TABLE EventoMacro (
    cdCli int NULL,
    cdMacro int NOT NULL,
    cdEvento int NOT NULL
)
GO

CREATE TABLE LayoutDeMacros (
    cdEmpRastrea int NOT NULL,
    cdLayout int NOT NULL,
    dsLayout varchar(255) NULL,
    tpTeclado int NULL,
    tpLayout varchar(10) NULL,
    flAtualizado int NULL,
    dtIncl datetime NULL,
    cdOp int NULL
)
GO

CREATE TABLE LayoutDeAcaoEmbarcada (
    cdEmpRastrea int NOT NULL,
    cdLayout int NOT NULL,
    dsLayout varchar(255) NULL,
    tpLayout varchar(10) NULL,
    dtIncl datetime NULL,
    cdOp int NULL
)
GO

CREATE TABLE TipoMensagem (
    CdEmpRastrea int NOT NULL,
    idMsg varchar(50) NOT NULL,
    TpMsg int NULL,
    dsMsgOrig varchar(255) NULL,
    dsMsg varchar(255) NULL,
    flAlerta int NULL,
    flAlarme int NULL,
    flGeraBaixado int NULL,
    cdAlerta int NULL,
    cdMotSuper int NULL,
    FlSituacao int NULL
)
GO

CREATE TABLE Posicao_Tmp (
    CDEMPRASTREA int NOT NULL,
    CDENDERRASTR varchar(30) NULL,
    VLLAT float NULL,
    VLLONG float NULL,
    DTINCL datetime NULL,
    DTPOS datetime NULL,
    DTRECEB datetime NULL,
    FLSITUACAO int NULL,
    FLIGNICAO int NULL,
    VLVELOCIDADE float NULL,
    FLTPPOS int NULL
)
GO

-- Temperature tests
CREATE TABLE SilTesteTemp (
    cdTesteTemp int NOT NULL PRIMARY KEY,
    cdEmpRastrea int NULL,
    nrPlaca varchar(10) NULL,
    nrRastreador varchar(30) NULL,
    flSituacao int NULL,
    dtIncl datetime NULL
)
GO

CREATE TABLE SilTesteTempDetalhes (
    cdTesteTemp int NOT NULL,
    dtTemp datetime NULL,
    vlTemp1 int NULL,
    vlTemp2 int NULL,
    vlTemp3 int NULL,
    vlTemp4 int NULL,
    vlTemp5 int NULL,
    vlTemp6 int NULL,
    dtIncl datetime NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- Commands
-- ---------------------------------------------------------------------------------------------

CREATE TABLE CMD (
    cdComando int NOT NULL PRIMARY KEY,
    dsCmd varchar(100) NULL,
    flNaoGerarAlerta int NULL,
    flVisualizaCMDComposto int NULL,
    flSitBau int NULL,
    flSitBloqueio int NULL,
    flSitDesengate int NULL,
    flSitSireneLed int NULL,
    flSit5Roda int NULL,
    flAlerta int NULL
)
GO

CREATE TABLE CMDEmpRastr (
    CdEmpRastrea int NOT NULL,
    cdComando int NOT NULL,
    nrNivelOBC varchar(2) NULL,
    cdCmdEmpRastr varchar(50) NULL,
    dsCmdBin varchar(500) NULL,
    flExpirarAposMinutos int NULL,
    vlExpirarAposMinutos int NULL
)
GO

CREATE TABLE CMDComposto (
    CdEmpRastrea int NOT NULL,
    cdCMD int NOT NULL,
    cdCmdSimples int NOT NULL,
    nrNivelOBC varchar(2) NULL
)
GO

CREATE TABLE EventoComando (
    cdCli int NULL,
    cdComando int NOT NULL,
    cdEvento int NOT NULL
)
GO

CREATE TABLE EventoAcao (
    cdEvtAcao int NOT NULL PRIMARY KEY,
    flCondParado int NULL,
    dtIncl datetime NULL
)
GO

-- Commands queued for the trackers. nrMesIncl is the month of dtIncl (Consulta.UltimoComandoEnviado).
CREATE TABLE CMDVeic (
    cdCmdVeic int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CdEmpRastrea int NULL,
    cdMonit int NULL,
    cdViag int NULL,
    cdVeic int NULL,
    nrPlacaVeic varchar(10) NULL,
    cdEndRastr varchar(30) NULL,
    nrNivelOBC varchar(2) NULL,
    flTipoCmd int NULL,
    cdComando int NULL,
    dsComando varchar(255) NULL,
    dsComandoBin varchar(500) NULL,
    nrMacro varchar(20) NULL,
    dtComando datetime NULL,
    dtEnvio datetime NULL,
    dtConf datetime NULL,
    dtIncl datetime NULL,
    dtAlter datetime NULL,
    nrMesIncl AS MONTH(dtIncl),
    flSituacao int NULL,
    flConfirma int NULL,
    idExterno int NULL,
    idEnvio int NULL,
    cdEvtAcao int NULL,
    cdErroEmpRastr varchar(50) NULL,
    CdOp int NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- E-mail
-- ---------------------------------------------------------------------------------------------

CREATE TABLE EnvioEmail (
    cdEmail int NOT NULL PRIMARY KEY,
    dsDe varchar(255) NULL,
    dsPara varchar(max) NULL,
    dsCopia varchar(max) NULL,
    dsAssunto varchar(255) NULL,
    dsTexto varchar(max) NULL,
    dsArqAnexos varchar(max) NULL,
    dsModulo varchar(100) NULL,
    dtIncl datetime NULL,
    CdOp int NULL,
    flFormato int NULL,
    flsituacao int NULL
)
GO

CREATE TABLE EmailRecebido (
    cdEmailRecebido int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    dsDe varchar(255) NULL,
    dsPara varchar(max) NULL,
    dsCC varchar(max) NULL,
    dsCCO varchar(max) NULL,
    dsAssunto varchar(255) NULL,
    dsCorpo varchar(max) NULL,
    dtRecebimento datetime NULL,
    dtInclusao datetime NULL,
    cdOpIncl int NULL
)
GO

CREATE TABLE Arquivo (
    cdArquivo int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    dsNomeArquivo varchar(255) NULL,
    dados varbinary(max) NULL,
    dtInclusao datetime NULL,
    cdOpIncl int NULL
)
GO

CREATE TABLE EmailAnexo (
    cdEmailRecebido int NOT NULL,
    cdArquivo int NOT NULL,
    dtInclusao datetime NULL
)
GO

CREATE TABLE EmailRecebidoCliente (
    cdEmailRecebido int NOT NULL,
    cdCliente int NOT NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- Mobile database (elvilorConnectionMobile): positions and messages of the mobile application
-- ---------------------------------------------------------------------------------------------

CREATE TABLE MobPosicao (
    idPosicao int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cdEmpRastrea int NULL,
    cdEnderRastr varchar(30) NULL,
    vlLat float NULL,
    vlLong float NULL,
    vlVelocidade float NULL,
    flIgnicao int NULL,
    dtPos datetime NULL,
    dtReceb datetime NULL
)
GO

CREATE TABLE MobMensagem (
    idMensagem int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    cdEmpRastrea int NULL,
    cdEnderRastr varchar(30) NULL,
    dsMsg varchar(max) NULL,
    nrMacro varchar(20) NULL,
    vlLat float NULL,
    vlLong float NULL,
    dtCriacao datetime NULL,
    dtReceb datetime NULL
)
GO

-- ---------------------------------------------------------------------------------------------
-- Procedures and function, each as its callers in src/ use it
-- ---------------------------------------------------------------------------------------------

-- Next value of the named counter @Campo (Funcao.BuscaID, Funcao.ExecutaSP.BuscaIDMensagem).
-- A counter not seen before starts at 0, so its first value is @inc.
CREATE PROCEDURE BuscaId @Campo varchar(50), @inc int = 1
AS
BEGIN
    IF NOT EXISTS (SELECT dsCampo FROM Sequencia WHERE dsCampo = @Campo)
        INSERT INTO Sequencia (dsCampo, vlUltimo) VALUES (@Campo, 0)
    UPDATE Sequencia SET vlUltimo = vlUltimo + @inc WHERE dsCampo = @Campo
    SELECT vlUltimo AS NovoCod FROM Sequencia WHERE dsCampo = @Campo
END
GO

-- One LogIntegracao row. Called with six arguments by position (Grava.LogDecorrencias) and with
-- the first five by name (GravaLog.GravaLogOcorrencia), so the process name is optional.
CREATE PROCEDURE INTEGRASPINSERELOGINTEGRACAO @pcdEmpRastrea int, @pdsRotina varchar(max),
    @pdsRegra varchar(max), @pdsExcecao varchar(max), @pdsAcao varchar(max), @dsProcesso varchar(max) = NULL
AS
BEGIN
    INSERT INTO LogIntegracao (cdEmpRastrea, dsRotina, dsRegra, dsExcecao, dsAcao, dsProcesso, dtIncl)
    VALUES (@pcdEmpRastrea, @pdsRotina, @pdsRegra, @pdsExcecao, @pdsAcao, @dsProcesso, getdate())
END
GO

-- Sets the monitoring's alert level to the highest priority among its open alerts (flSituacao
-- 10 is a closed alert; no open alert gives 0). The UPDATE's row count is what
-- Grava.AtualizaNivelAlertaDaMonitoraco waits for; CodErro (0 done, 1 no such monitoring) is what
-- Funcao.ExecutaSP.AjustaNivelAlertaMonitoracao reads.
CREATE PROCEDURE spAjustaNivelAlertaMonitoracao @pcdMonit int
AS
BEGIN
    DECLARE @nivel int
    DECLARE @CodErro int
    SET @CodErro = 0
    SELECT @nivel = MAX(n.vlPrioridade) FROM MonitNConf mn INNER JOIN NConf n ON n.cdNConf = mn.cdNConf
        WHERE mn.cdMonit = @pcdMonit AND mn.flSituacao <> 10
    IF NOT EXISTS (SELECT cdMonit FROM Monitoracao WHERE cdMonit = @pcdMonit)
        SET @CodErro = 1
    UPDATE Monitoracao SET vlNivelAlerta = ISNULL(@nivel, 0) WHERE cdMonit = @pcdMonit
    SELECT @CodErro AS CodErro
END
GO

-- Keeps the state of one routine of one cycle of a process (Grava.AtualizaControleMonitor).
CREATE PROCEDURE SPAtualizaControleMonitor @codigoProcesso int, @codigoCiclo int, @codigoRotina int,
    @statusRotina varchar(50), @statusCiclo varchar(50)
AS
BEGIN
    IF EXISTS (SELECT cdProcesso FROM ControleMonitor
               WHERE cdProcesso = @codigoProcesso AND cdCiclo = @codigoCiclo AND cdRotina = @codigoRotina)
        UPDATE ControleMonitor SET dsStatusRotina = @statusRotina, dsStatusCiclo = @statusCiclo, dtAlter = getdate()
        WHERE cdProcesso = @codigoProcesso AND cdCiclo = @codigoCiclo AND cdRotina = @codigoRotina
    ELSE
        INSERT INTO ControleMonitor (cdProcesso, cdCiclo, cdRotina, dsStatusRotina, dsStatusCiclo, dtAlter)
        VALUES (@codigoProcesso, @codigoCiclo, @codigoRotina, @statusRotina, @statusCiclo, getdate())
END
GO

-- Queues the non-conformity e-mail of a trip in EnvioEmail (Grava.EmailDeNaoConformidade), with
-- the next 'cdEmail' counter as its key, as Email.AtualizacaoLayoutMacros does.
CREATE PROCEDURE SPENVIOEMAILNCONF @DSCLIENTE varchar(100), @CDVIAG int, @DSMOTORISTA varchar(100),
    @DSTRANSP varchar(100), @DSCABECALHO varchar(255), @DSEMAIL varchar(max), @NRPLACACAVALO varchar(10),
    @NRPLACACARRETA varchar(10), @NRFROTA varchar(20), @CDENDRASTR varchar(30), @DSEMPRASTREA varchar(100),
    @DSCIDORIG varchar(110), @DSCIDDEST varchar(110), @NRNCONF int, @DSEVENTO varchar(max),
    @DSPRODUTO varchar(100), @DSALERTA varchar(max), @NRCONTROLECARGA varchar(30) = NULL, @CDTPNCONF int = NULL
AS
BEGIN
    DECLARE @cdEmail int
    IF NOT EXISTS (SELECT dsCampo FROM Sequencia WHERE dsCampo = 'cdEmail')
        INSERT INTO Sequencia (dsCampo, vlUltimo) VALUES ('cdEmail', 0)
    UPDATE Sequencia SET vlUltimo = vlUltimo + 1 WHERE dsCampo = 'cdEmail'
    SELECT @cdEmail = vlUltimo FROM Sequencia WHERE dsCampo = 'cdEmail'
    INSERT INTO EnvioEmail (cdEmail, dsPara, dsAssunto, dsTexto, dsModulo, dtIncl, CdOp, flFormato, flsituacao)
    VALUES (@cdEmail, @DSEMAIL, @DSCABECALHO,
        'Cliente: ' + ISNULL(@DSCLIENTE, '') + ' | Viagem: ' + CAST(@CDVIAG AS varchar(20))
        + ' | Motorista: ' + ISNULL(@DSMOTORISTA, '') + ' | Transportadora: ' + ISNULL(@DSTRANSP, '')
        + ' | Placa: ' + ISNULL(@NRPLACACAVALO, '') + ' / ' + ISNULL(@NRPLACACARRETA, '')
        + ' | Frota: ' + ISNULL(@NRFROTA, '') + ' | Rastreador: ' + ISNULL(@CDENDRASTR, '')
        + ' | Empresa de rastreamento: ' + ISNULL(@DSEMPRASTREA, '')
        + ' | Origem: ' + ISNULL(@DSCIDORIG, '') + ' | Destino: ' + ISNULL(@DSCIDDEST, '')
        + ' | Nao conformidade: ' + ISNULL(CAST(@NRNCONF AS varchar(20)), '') + ' | Evento: ' + ISNULL(@DSEVENTO, '')
        + ' | Produto: ' + ISNULL(@DSPRODUTO, '') + ' | Alerta: ' + ISNULL(@DSALERTA, '')
        + ' | Controle de carga: ' + ISNULL(@NRCONTROLECARGA, ''),
        'NCONF', getdate(), 0, 0, 0)
END
GO

-- Points and documents of a trip still to be sent as targets (Consulta.PontosEDocumentosDaViagem,
-- read by Funcao.AssociaAlvos); flAlvoJaCad counts the targets already embarked for the point.
-- @tipoAlvo 0 means every kind of target.
CREATE PROCEDURE SPPONTOSEDOCUMENTOSDAVIAGEM @cdViag int, @cdRota int, @cdCli int, @cdOp int,
    @cdEmpRastrea int, @tipoAlvo int = 0
AS
BEGIN
    SELECT p.nrSeq, p.flOrigem, p.cdApoio, p.cdDoc, p.dsNome, p.vlLat, p.vlLong, p.dsRua, p.nrRua,
        p.dsBairro, p.nrCEP, p.nrFone1, p.nrFone2, p.cdCID, p.cdTpAlvo,
        (SELECT COUNT(*) FROM AlvoEmbarcado a WHERE a.cdViag = p.cdViag AND a.nrSeq = p.nrSeq) AS flAlvoJaCad
    FROM PontoViagem p
    WHERE p.cdViag = @cdViag AND (@tipoAlvo = 0 OR p.cdTpAlvo = @tipoAlvo)
    ORDER BY p.nrSeq
END
GO

-- The next target of the trip still to be reached (flSituacao 0) at the vehicle's position
-- (within 0.01 degree), or simply the next one when the client does not check the delivery
-- distance (Consulta.QualEraAlvoDoVeiculo).
CREATE PROCEDURE SPRECUPERAALVOSPROCESSAR @cdCli int, @vlLat float, @vlLong float, @cdViag int,
    @NaoVerDistEntrega int = 0
AS
BEGIN
    IF @NaoVerDistEntrega = 1
        SELECT TOP 1 cdAlvoEmb AS cdAlvo, cdTpAlvo FROM AlvoEmbarcado
        WHERE cdViag = @cdViag AND flSituacao = 0
        ORDER BY nrSeq
    ELSE
        SELECT TOP 1 cdAlvoEmb AS cdAlvo, cdTpAlvo FROM AlvoEmbarcado
        WHERE cdViag = @cdViag AND flSituacao = 0
          AND CAST(vlLat AS float) >= @vlLat - 0.01 AND CAST(vlLat AS float) <= @vlLat + 0.01
          AND CAST(vlLong AS float) >= @vlLong - 0.01 AND CAST(vlLong AS float) <= @vlLong + 0.01
        ORDER BY nrSeq
END
GO

-- The trip's route when it differs from @rotaAtual (Consulta.ExisteRota); NULL arguments match
-- any client / any current route.
CREATE PROCEDURE SPConsAltRota @cdViag int, @cdCli int = NULL, @rotaAtual int = NULL
AS
BEGIN
    SELECT r.cdRota, r.dsRota
    FROM Viagem v INNER JOIN Rota r ON r.cdRota = v.cdRota
    WHERE v.cdViag = @cdViag
      AND (@cdCli IS NULL OR v.CdCli = @cdCli)
      AND (@rotaAtual IS NULL OR v.cdRota <> @rotaAtual)
END
GO

-- The temperature test to process for a tracker (by tracker or, when given, by plate): a pending
-- test (0) becomes in progress (1); cdRetorno is its code. No row when the vehicle has none.
CREATE PROCEDURE SilSpTesteTempProcessar @cdEmpRastrea int, @nrPlaca varchar(10), @nrRastreador varchar(30)
AS
BEGIN
    DECLARE @cdTesteTemp int
    SELECT @cdTesteTemp = MAX(cdTesteTemp) FROM SilTesteTemp
    WHERE cdEmpRastrea = @cdEmpRastrea AND flSituacao IN (0, 1)
      AND (nrRastreador = @nrRastreador OR (@nrPlaca <> '' AND nrPlaca = @nrPlaca))
    IF @cdTesteTemp > 0
    BEGIN
        UPDATE SilTesteTemp SET flSituacao = 1 WHERE cdTesteTemp = @cdTesteTemp AND flSituacao = 0
        SELECT @cdTesteTemp AS cdRetorno
    END
END
GO

-- Mobile positions after the last one already read (Consulta.PosicoesMobile).
CREATE PROCEDURE MOBSPPOSICAOATUALIZA @ultimoID int
AS
BEGIN
    SELECT idPosicao, cdEmpRastrea, cdEnderRastr, vlLat, vlLong, vlVelocidade, flIgnicao, dtPos, dtReceb
    FROM MobPosicao WHERE idPosicao > @ultimoID ORDER BY idPosicao
END
GO

-- Mobile messages after the last one already read (Consulta.MensagemMobile).
CREATE PROCEDURE MOBSPMENSAGEMATUALIZA @ultimoID int
AS
BEGIN
    SELECT idMensagem, cdEmpRastrea, cdEnderRastr, dsMsg, nrMacro, vlLat, vlLong, dtCriacao, dtReceb
    FROM MobMensagem WHERE idMensagem > @ultimoID ORDER BY idMensagem
END
GO

-- 'City/UF' of a city code (Consulta.DadosParaEnvioEmail); NULL for an unknown city.
CREATE FUNCTION dbo.RETORNACIDADEUF(@cdCid int) RETURNS varchar(110)
AS
BEGIN
    DECLARE @retorno varchar(110)
    SELECT @retorno = c.dsNomeCid + '/' + e.dsSiglaUF FROM Cidade c INNER JOIN Estado e ON e.cdUF = c.cdUF
    WHERE c.CdCid = @cdCid
    RETURN @retorno
END
GO
