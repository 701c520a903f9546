/*
 * Callback contract through which a Solver.Agent reports that it started, succeeded, failed or was
 * canceled.
 */
namespace FXCore {
    public interface AgentMonitor {
        void solverStarted(Solver.Agent agent);
        void solverSuccess(Solver.Agent agent);
        void solverFailed(Solver.Agent agent);
        void solverCanceled(Solver.Agent agent);
    }
}
