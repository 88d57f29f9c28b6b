/*
 * Drives HandleMethodBoundaryAspect by hand through OnEntry and then OnException, the order a real
 * call would use. It checks two things: the aspect sets the flow to Continue rather than
 * rethrowing, and its log4net logger writes exactly two lines, a DEBUG line with the method and
 * its rendered arguments and an ERROR line that chains the outer and inner exception messages.
 */
using System;
using System.Linq;
using ClasseBiblioteca.Handlers;
using log4net.Appender;
using log4net.Config;
using PostSharp.Aspects;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    public class AspectoTests
    {
        [Fact]
        public void RegistraChamadaEExcecaoEContinua()
        {
            // The in-memory appender receives every event logged after this point, so the rendered
            // messages can be read back and compared.
            MemoryAppender memoria = new MemoryAppender();
            BasicConfigurator.Configure(memoria);
            // The arguments mix ints, a string and null, so the expected text shows how each kind
            // renders: numbers bare, the string quoted and null as the word null.
            MethodExecutionArgs args = new MethodExecutionArgs(typeof(Funcao).GetMethod("TemperaturaEValida"), new object[] { 164048, 30, "a", null });
            HandleMethodBoundaryAspect aspecto = new HandleMethodBoundaryAspect();

            aspecto.OnEntry(args);
            // The exception has an inner one, so the ERROR line must walk the chain, numbering
            // each message from 0.
            args.Exception = new InvalidOperationException("fora", new ArgumentException("dentro"));
            aspecto.OnException(args);

            Assert.Equal(FlowBehavior.Continue, args.FlowBehavior);
            // Events are filtered by logger name because the appender also collects events from
            // any other logger that writes during the test.
            Assert.Equal(new[]
            {
                "DEBUG ClasseBiblioteca.Funcao.TemperaturaEValida(164048, 30, \"a\", null) ",
                "ERROR ClasseBiblioteca.Funcao.TemperaturaEValida(164048, 30, \"a\", null) Exception 0:fora ==>Exception 1:dentro"
            }, memoria.GetEvents().Where(e => e.LoggerName == "HandleMethodBoundaryAspect").Select(e => e.Level + " " + e.RenderedMessage));
        }
    }
}
