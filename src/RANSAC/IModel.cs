using System.Collections.Generic;
namespace melveLia.Math3D.RANSAC {
	/// <summary>
	/// Saved parameters of a solved model; each model declares its own ModelSolveState.
	/// </summary>
	public interface IModelSolveState {
	}

	public interface IModel {
		IModelSolveState CreateSolveState ();

		void ApplySolveState (IModelSolveState s) ;
	}

	/// <summary>
	/// Model fitted by Solve; ReprojectError writes one error per point into errs.
	/// </summary>
	public interface IModel<T> :IModel {
		int DataSizeToSolve { get; }
		object Value { get; set; }
		bool Solve (IData<T> dt);
		void ReprojectError (float[] errs, IData<T> dt, IList<int> indices = null);

	}
}
