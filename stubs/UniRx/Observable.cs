// Stand-in for UniRx, served by no registry: the operators IpResolveGetter calls, handed on to System.Reactive.
using System;
using System.Collections.Generic;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe)
        {
            return Rx.Create(subscribe);
        }

        public static IObservable<T> Return<T>(T value)
        {
            return Rx.Return(value);
        }

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source)
        {
            return Rx.ToObservable(source);
        }

        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source,
            Func<T, IObservable<TResult>> selector)
        {
            return Rx.SelectMany(source, selector);
        }

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector)
        {
            return Rx.Select(source, selector);
        }

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            return Rx.Timeout(source, dueTime);
        }

        public static IObservable<T> Last<T>(this IObservable<T> source)
        {
            return Rx.LastAsync(source);
        }

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source,
            Func<TException, IObservable<T>> errorHandler) where TException : Exception
        {
            return Rx.Catch(source, errorHandler);
        }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;
    }
}
