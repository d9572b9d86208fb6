/*
 * Checks that runtime message texts come by language: an English exception message, a French text,
 * an unknown language falling back to English, and an unknown message number giving a not-found
 * text.
 */
using LorvaVel;
using Xunit;

namespace Tests.Runtime
{
    public class MessageTests
    {
        [Fact]
        public void ExceptionTextsComeFromTheEmbeddedTableOfTheLanguage()
        {
            Assert.Equal("Field CUSNO is not in the working list.",
                new WorkingListUnexpectedFieldException(new MultilingualString("ENG"), "CUSNO").Message);
            Assert.Equal("La vérification de licence sur le serveur a échoué.", new MultilingualString("FRA").MString(38));
            Assert.Equal("There is no connection to the server.", new MultilingualString("XXX").MString(8));
            Assert.Equal("Unable to find requested message.", new MultilingualString("JPN").MString(9999));
        }
    }
}
