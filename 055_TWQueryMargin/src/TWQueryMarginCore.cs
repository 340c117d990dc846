/// <summary>
/// Function shape taking five arguments, the fifth passed by reference.
/// </summary>
internal delegate TResult TransformHandler<T1, T2, T3, T4, T5, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, ref T5 arg5);
