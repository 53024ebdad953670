/*
 * Valid when the user's variant for the named experiment is one of the listed variants. The
 * variant comes from the network config when NetworkExperiment is set and from the user manager
 * otherwise.
 */
using System.Collections.Generic;

public class ExperimentCondition : Condition
{
    public ExperimentCondition(string experimentName, HashSet<int> experimentVariants, bool networkExperiment)
    {
        ExperimentName = experimentName;
        ExperimentVariants = experimentVariants;
        NetworkExperiment = networkExperiment;
    }

    public string ExperimentName { get; private set; }
    public HashSet<int> ExperimentVariants { get; private set; }
    public bool NetworkExperiment { get; private set; }
    public override bool IsValid()
    {
        return ExperimentVariants.Contains(NetworkExperiment ? Talvirio.NetworkConfig.Experiments.GetVariant(ExperimentName) : UserManager.Instance.GetExperiment(ExperimentName));
    }

    public const string ConfigKey = "Experiment";
}
