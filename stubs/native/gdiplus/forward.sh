#!/bin/sh
# Builds the libgdiplus stand-in (gdiplus.c) into $1/libgdiplus-standin.so, with a forwarder for
# every other function of the real libgdiplus, and $1/mono-cfg: Mono's configuration with
# System.Drawing sent to the stand-in. A run sets MONO_CFG_DIR to that folder.
set -e
out="$1"
here=$(dirname "$0")
real=$(readlink -f /usr/lib/libgdiplus.so.0)
work=$(mktemp -d)
nm -D --defined-only "$real" | awk '$2 == "T" && $3 != "GdipCreateBitmapFromScan0" && $3 != "GdipLoadImageFromDelegate_linux" { print $3 }' > "$work/names"
count=$(wc -l < "$work/names")
# Each forwarder jumps through its slot of the table, in the machine's own assembly.
case $(uname -m) in
  aarch64|arm64) jump='adrp x16, standin_table+%d\\n ldr x16, [x16, #:lo12:standin_table+%d]\\n br x16' ;;
  *) jump='jmp *standin_table+%d(%%rip)' ;;
esac
{
  echo '#include <dlfcn.h>'
  echo "__attribute__((visibility(\"hidden\"))) void *standin_table[$count];"
  echo 'void *standin_real;'
  echo 'static const char *names[] = {'
  sed 's/.*/    "&",/' "$work/names"
  echo '};'
  awk -v jump="$jump" '{ printf "__asm__(\".globl %s\\n.type %s,@function\\n%s: " jump "\\n\");\n", $1, $1, $1, (NR - 1) * 8, (NR - 1) * 8 }' "$work/names"
  echo '__attribute__((constructor)) static void forward(void)'
  echo '{'
  echo "    standin_real = dlopen(\"$real\", RTLD_NOW | RTLD_GLOBAL);"
  echo "    for (int i = 0; i < $count; i++) standin_table[i] = dlsym(standin_real, names[i]);"
  echo '}'
} > "$work/forward.c"
gcc -shared -fPIC -O2 -o "$out/libgdiplus-standin.so" "$here/gdiplus.c" "$work/forward.c" -ldl
rm -r "$work"
cfg="$out/mono-cfg/mono"
rm -rf "$out/mono-cfg"
mkdir -p "$cfg/assemblies/System.Drawing"
for entry in /etc/mono/*; do
  [ "$(basename "$entry")" = config ] || ln -s "$entry" "$cfg/"
done
shim=$(cd "$out" && pwd)/libgdiplus-standin.so
sed "s|target=\"libgdiplus.so.0\"|target=\"$shim\"|" /etc/mono/config > "$cfg/config"
printf '<configuration>\n  <dllmap dll="gdiplus.dll" target="%s" />\n</configuration>\n' "$shim" > "$cfg/assemblies/System.Drawing/System.Drawing.config"
