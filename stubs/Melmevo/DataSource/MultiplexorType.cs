// Stand-in for Melmevo.DataSource's MultiplexorType: plain signal, multiplexor switch or multiplexed signal.
namespace Melmevo.DataSource
{
    public enum MultiplexorType
    {
        NotSet = 0,
        Regular = 0,
        NormalSignalOrSwitchValue = 0,
        Multiplexor = 1,
        MultiplexedSignal = 2
    }
}
