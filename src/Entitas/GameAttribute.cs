/*
 * Pool attribute whose constructor passes the pool name Game to its base.
 */
using Entitas;
using Entitas.CodeGenerator;

public class GameAttribute : Entitas.CodeGenerator.PoolAttribute {

	public GameAttribute() : base("Game") {
	}
}
