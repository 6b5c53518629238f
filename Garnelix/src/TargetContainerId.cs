/*
 * Gives the ID of the container (configuration) this machine belongs to, for the console, which
 * preselects it in its configuration list, and for the logon agent, which builds the user's
 * configuration from it. The machine is matched against the agents file by XMLConfigReader, the
 * same host name / FQDN / IP rules the configuration reader uses (with its container.last and
 * Default fallbacks), and the resolved name is turned into its ConfigurationId through the
 * container list. 0 stands for Default.
 */

public static class TargetContainerId
{
    /// <summary>
    /// The ConfigurationId of this machine's container, or 0 (Default) when the machine is not
    /// assigned, its container is not in the list, or a file is missing. productName and
    /// productVersion are accepted for the callers' sake; the match needs only the files.
    /// </summary>
    public static int GetTargetContainerId(string configDirectory, string agentsFileName, string containerFileName,
        string productName, string productVersion, LogWriter LogWriter)
    {
        // The paths are built the way XMLConfigReader.ReadXMLconfig builds them, so the console,
        // the agent and the configuration reader all read the same two files.
        string agentsXmlPath = System.IO.Path.Combine(configDirectory, agentsFileName);
        string containerXmlPath = System.IO.Path.Combine(configDirectory, containerFileName);

        string containerName = XMLConfigReader.GetContainerNameForCurrentMachine(agentsXmlPath, containerXmlPath, LogWriter);
        int containerId = XMLConfigReader.ContainerIdOrDefault(containerXmlPath, containerName, LogWriter);
        LogWriter.LogWrite("Target container of this machine: '" + containerName + "' (ID " + containerId + ")");
        return containerId;
    }
}
