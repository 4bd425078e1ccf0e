/*
 * Pool attribute whose constructor passes the pool name States to its base.
 */
using Entitas;
using Entitas.CodeGenerator;

public class StatesAttribute : Entitas.CodeGenerator.PoolAttribute {

	public StatesAttribute() : base("States") {
	}
}
