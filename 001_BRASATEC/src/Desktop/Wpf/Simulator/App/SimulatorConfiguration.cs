/*
 * Reads the MaxDegreeOfParallelism app setting at construction; if the key is missing or not an
 * integer, TryParse fails and the default of -1 stays.
 */
using System.Configuration;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public class SimulatorConfiguration: ISimulatorConfiguration
    {
        public int MaxDegreeOfParallelism { get; } = -1;

        public SimulatorConfiguration()
        {
            if (int.TryParse(ConfigurationManager.AppSettings["MaxDegreeOfParallelism"], out var degreeOfParallelism))
            {
                MaxDegreeOfParallelism = degreeOfParallelism;

            }
        }    
    }
}
