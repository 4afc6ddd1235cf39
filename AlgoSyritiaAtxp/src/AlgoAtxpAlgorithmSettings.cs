/*
 * Carries the standard settings plus Ref, a link back to the owning AlgoAtxp.
 */
namespace AlgoSyritiaAtxp
{
    using DorvaTix;

    public class AlgoAtxpAlgorithmSettings : StdSpiAlgorithmSettings
    {
        public AlgoAtxp Ref;

        public AlgoAtxpAlgorithmSettings(AlgoAtxp classRef)
        {
            Ref = classRef;
        }
    }
}
