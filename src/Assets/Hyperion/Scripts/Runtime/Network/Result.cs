/*
 * Pairs an outcome State with a Value; new results start SUCCESSFUL with default Value.
 */
namespace HyperionApi.Network{
    public class Result : Result<object>{}

    public class Result<T>{
        public State State;
        public T Value;

        public Result(){
            State = State.SUCCESSFUL;
            Value = default(T);
        }
    }
}
